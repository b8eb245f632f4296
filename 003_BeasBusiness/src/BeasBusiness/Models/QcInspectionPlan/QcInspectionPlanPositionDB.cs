/*
 * Maps the inspection plan position table BEAS_QSARTIKEL, where each row is one check of a plan,
 * keyed by item code, customer ID and position ID. The first two key columns carry the same names
 * as the plan header's key. Auditing applies under QualityControl, and permissions come from the
 * "qc-inspection-plans" resource. Target, minimum and maximum values use a fixed decimal
 * precision.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcInspectionPlan;

/// <summary>
/// Entity for accessing inspection plan position data (BEAS_QSARTIKEL) from SAP HANA.
/// </summary>
[Auditable("QcInspectionPlanPosition", Category = "QualityControl")]
[Table("BEAS_QSARTIKEL")]
[PrimaryKey(nameof(ItemCode), nameof(CustomerId), nameof(PositionId))]
[NoPermissionResource("Covered by 'qc-inspection-plans'")]
internal class QcInspectionPlanPositionDB
{
    /// <summary>
    /// The PrimaryKey attribute sets the key order. Column Order only affects column placement when
    /// Entity Framework creates the table.
    /// </summary>
    [Key]
    [Column("ItemCode", Order = 0)]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    [Key]
    [Column("KND_ID", Order = 1)]
    [StringLength(20)]
    public required string CustomerId { get; set; }

    /// <summary>
    /// PositionId is a required non-nullable int, so each position needs an explicit number. Two
    /// positions under the same item code and customer ID cannot share one.
    /// </summary>
    [Key]
    [Column("POS_ID", Order = 2)]
    public required int PositionId { get; set; }

    [Column("POS_TEXT")]
    [StringLength(20)]
    public string? PositionText { get; set; }

    [Column("SORT_ID")]
    public int? SortId { get; set; }

    [Column("QS_ID")]
    [StringLength(50)]
    public string? QualityStandardId { get; set; }

    [Column("BEZ")]
    public string? Description { get; set; }

    [Column("TYP")]
    [StringLength(1)]
    public string? Type { get; set; }

    /// <summary>
    /// Precision(19, 6) allows 19 digits in total, 6 of them after the decimal point. A value such
    /// as 12.3456789 cannot keep its seventh decimal place, and at most 13 digits remain before the
    /// point.
    /// </summary>
    [Column("SOLLWERT")]
    [Precision(19, 6)]
    public decimal? TargetValue { get; set; }

    [Column("ME_ID")]
    [StringLength(20)]
    public string? UnitOfMeasure { get; set; }

    [Column("MINIMAL")]
    [Precision(19, 6)]
    public decimal? MinValue { get; set; }

    [Column("MAXIMAL")]
    [Precision(19, 6)]
    public decimal? MaxValue { get; set; }

    [Column("RELEVANT")]
    [StringLength(1)]
    public string? Relevant { get; set; }

    [Column("DRUCKKZ")]
    [StringLength(1)]
    public string? PrintFlag { get; set; }

    [Column("WKZ_ID")]
    [StringLength(20)]
    public string? ToolId { get; set; }

    [Column("GROUP_ID")]
    [StringLength(20)]
    public string? GroupId { get; set; }

    [Column("BITMAP")]
    [StringLength(50)]
    public string? Bitmap { get; set; }

    [Column("COLORID")]
    public int? ColorId { get; set; }

    [Column("ManualRelease")]
    public int? ManualRelease { get; set; }

    [Column("ReleaseAutomatic")]
    public int? ReleaseAutomatic { get; set; }

    [Column("QCPickList")]
    [StringLength(255)]
    public string? QcPickList { get; set; }

    /// <summary>
    /// The property name Condition differs from its column TYPVALUE, so queries and mappings must
    /// use Condition.
    /// </summary>
    [Column("TYPVALUE")]
    [StringLength(50)]
    public string? Condition { get; set; }

    [Column("RuleId")]
    [StringLength(50)]
    public string? RuleId { get; set; }

    [Column("CardCode")]
    [StringLength(50)]
    public string? CardCode { get; set; }

    /// <summary>
    /// These position settings are nullable ints, like the release settings above, so a NULL reads
    /// as null.
    /// </summary>
    [Column("OnlyAllPoReceipt")]
    public int? OnlyAllPoReceipt { get; set; }

    [Column("OnlyAllMeasuredPosition")]
    public int? OnlyAllMeasuredPosition { get; set; }

    [Column("AllwaysAfterError")]
    public int? AllwaysAfterError { get; set; }

    [Column("UDF1")]
    [StringLength(100)]
    public string? UDF1 { get; set; }

    [Column("UDF2")]
    [StringLength(100)]
    public string? UDF2 { get; set; }

    [Column("UDF3")]
    [StringLength(100)]
    public string? UDF3 { get; set; }

    [Column("UDF4")]
    [StringLength(100)]
    public string? UDF4 { get; set; }

    [Column("UDF5")]
    [StringLength(100)]
    public string? UDF5 { get; set; }

    [Column("UDF6")]
    [StringLength(100)]
    public string? UDF6 { get; set; }

    [Column("UDF7")]
    [StringLength(100)]
    public string? UDF7 { get; set; }

    [Column("UDF8")]
    [StringLength(100)]
    public string? UDF8 { get; set; }

    [Column("UDF9")]
    [StringLength(100)]
    public string? UDF9 { get; set; }

    [Column("UDF10")]
    [StringLength(100)]
    public string? UDF10 { get; set; }

    [Column("UDF11")]
    [StringLength(100)]
    public string? UDF11 { get; set; }

    [Column("UDF12")]
    [StringLength(100)]
    public string? UDF12 { get; set; }

    [Column("UDF13")]
    [StringLength(100)]
    public string? UDF13 { get; set; }

    [Column("UDF14")]
    [StringLength(100)]
    public string? UDF14 { get; set; }

    [Column("UDF15")]
    [StringLength(100)]
    public string? UDF15 { get; set; }

    /// <summary>
    /// Script has no length limit, unlike the UDF columns, which are limited to 100 characters
    /// each.
    /// </summary>
    [Column("SCRIPT")]
    public string? Script { get; set; }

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
