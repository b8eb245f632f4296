/*
 * Entity mapping for table BEAS_PERS_WAGETYPE. EF Core's PrimaryKey attribute declares a composite
 * key of PersId, DateId and CountId, so several rows can share one person and date and differ only
 * by CountId. The entity is audited as PersonnelWageType. It has no permission resource of its
 * own; its attribute points to "personnel" instead.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PersonnelWageType;

[Table("BEAS_PERS_WAGETYPE")]
[PrimaryKey(nameof(PersId), nameof(DateId), nameof(CountId))]
[Auditable("PersonnelWageType", Category = "Attendance")]
[Permission.NoPermissionResource("Covered by 'personnel'")]
internal class PersonnelWageTypeDB
{
    /// <summary>
    /// Required key part, limited to 20 characters in the column.
    /// </summary>
    [Column("PERS_ID")]
    [StringLength(20)]
    public required string PersId { get; set; }

    /// <summary>
    /// DateId is a full DateTime. PersonnelWageTypeDomain has no DateId; it holds Jahr and Monat
    /// instead.
    /// </summary>
    [Column("DATEID")]
    public DateTime DateId { get; set; }

    [Column("COUNTID")]
    public int CountId { get; set; }

    [Column("WAGETYPE")]
    [StringLength(20)]
    public string? WageType { get; set; }

    [Column("ABWGRND_ID")]
    [StringLength(20)]
    public string? AbsenceTypeId { get; set; }

    [Column("KSTST_ID")]
    [StringLength(20)]
    public string? CostCenterId { get; set; }

    [Column("COSTCARIER")]
    [StringLength(20)]
    public string? CostCarrierId { get; set; }

    /// <summary>
    /// Precision(19, 6) tells EF Core to store up to 13 digits before the decimal point and 6 after
    /// it. For example, 1234.5 hours is stored as 1234.500000. Days and AdditionalValue use the
    /// same precision.
    /// </summary>
    [Column("HOURS")]
    [Precision(19, 6)]
    public decimal? Hours { get; set; }

    [Column("Days")]
    [Precision(19, 6)]
    public decimal? Days { get; set; }

    [Column("ADDITIONALVALUE")]
    [Precision(19, 6)]
    public decimal? AdditionalValue { get; set; }

    [Column("INFORMATION")]
    [StringLength(255)]
    public string? Information { get; set; }

    /// <summary>
    /// Locked is a nullable int. PersonnelWageTypeDomain.ApplyNewRowDefaults sets it to 1 for a new
    /// row when it is null.
    /// </summary>
    [Column("Locked")]
    public int? Locked { get; set; }

    [Column("UDF1")]
    [StringLength(50)]
    public string? UDF1 { get; set; }

    [Column("UDF2")]
    [StringLength(50)]
    public string? UDF2 { get; set; }

    [Column("UDF3")]
    [StringLength(50)]
    public string? UDF3 { get; set; }

    [Column("UDF4")]
    [StringLength(50)]
    public string? UDF4 { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}
