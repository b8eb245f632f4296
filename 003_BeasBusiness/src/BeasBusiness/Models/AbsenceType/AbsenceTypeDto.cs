/*
 * Public shape of an absence type, including the created and modified stamps that
 * AbsenceTypeDomain does not have. Data annotations bound its input: the id must satisfy
 * BeasIdentifier, the percentages lie in 0 to 100 and Hours lies in 0 to 24.
 */
using BeasBusiness.Models.Validation;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.AbsenceType;

public class AbsenceTypeDto
{
    /// <summary>
    /// Only the BeasIdentifier attribute applies here, and the 20-character limit is checked in
    /// AbsenceTypeDomain.Validate.
    /// </summary>
    [BeasIdentifier]
    public required string AbsenceReasonId { get; set; }
    public required string Description { get; set; }
    /// <summary>
    /// Range accepts null, so a missing percentage passes and only a supplied value must lie within
    /// 0 to 100.
    /// </summary>
    [Range(0, 100)]
    public short? PaidPercent { get; set; }
    [Range(0, 100)]
    public short? SickPercent { get; set; }
    [Range(0, 100)]
    public short? VacationPercent { get; set; }
    [Range(0, 100)]
    public short? TrainingPercent { get; set; }
    public short? HoursType { get; set; }
    /// <summary>
    /// Bounds Hours to a single day, 0 to 24.
    /// </summary>
    [Range(0, 24)]
    public decimal? Hours { get; set; }
    public bool PlanToActual { get; set; }
    public bool ConsiderAttendance { get; set; }
    public bool DayOff { get; set; }
    public bool Available { get; set; }
    public bool Locked { get; set; }
    public string? WageType1 { get; set; }
    [Range(0, 100)]
    public decimal? WageType1Pc { get; set; }
    public string? WageType2 { get; set; }
    [Range(0, 100)]
    public decimal? WageType2Pc { get; set; }
    public int? Color { get; set; }
    public string? BitmapId { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    /// <summary>
    /// Only this type carries these audit stamps; AbsenceTypeDomain has no matching properties.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
