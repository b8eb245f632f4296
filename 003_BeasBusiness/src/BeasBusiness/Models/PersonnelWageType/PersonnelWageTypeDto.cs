/*
 * Public shape of one wage type entry. It carries both the stored key fields (DateId and CountId)
 * and the Jahr and Monat fields that the domain model checks. It also carries Description, Color
 * and BitmapId, the same three fields PersonnelWageTypeRow holds beside the stored row. There is
 * no logic here.
 */
using System;

namespace BeasBusiness.Models.PersonnelWageType;

public class PersonnelWageTypeDto
{
    public required string PersId { get; set; }
    public DateTime DateId { get; set; }
    public int CountId { get; set; }
    public int Jahr { get; set; }
    public int Monat { get; set; }
    public string? WageType { get; set; }
    public string? AbsenceTypeId { get; set; }
    public string? CostCenterId { get; set; }
    public string? CostCarrierId { get; set; }
    public decimal? Hours { get; set; }
    public decimal? Days { get; set; }
    public decimal? AdditionalValue { get; set; }
    public string? Information { get; set; }
    public int? Locked { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? Description { get; set; }
    public int? Color { get; set; }
    public string? BitmapId { get; set; }
}
