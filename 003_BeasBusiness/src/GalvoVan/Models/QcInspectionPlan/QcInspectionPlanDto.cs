/*
 * Defines the inspection plan transfer shape and three table-mapped entities with their own
 * transfer shapes: parallel plans, measurement positions and sampling rules. Each entity is keyed
 * by item code and customer id plus further key parts. Column maps each property to its table
 * column, so property and column names can differ, as with Condition on TYPVALUE. Each entity
 * carries the Auditable attribute, and its NoPermissionResource text points to the
 * 'qc-inspection-plans' resource. The transfer shapes mostly mirror their entities, but the
 * parallel plan shape adds three SubPlan fields and the sampling shape has no ChargeId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
namespace BeasBusiness.Models.QcInspectionPlan;

/// <summary>
/// Flat shape for one inspection plan of an item and customer. Besides the plan's own settings it
/// carries group display values, release and measuring flags, fifteen user fields and audit stamps,
/// all nullable except the two keys and Reference.
/// </summary>
public class QcInspectionPlanDto
{
    public required string ItemCode { get; set; }

    /// <summary>
    /// AllowEmptyStrings lets an empty CustomerId pass validation while null still fails. The
    /// required keyword separately forces callers to set it in object initializers.
    /// </summary>
    [Required(AllowEmptyStrings = true)]
    public required string CustomerId { get; set; }

    public DateTime? ValidFrom { get; set; }

    public DateTime? ValidTo { get; set; }

    /// <summary>
    /// Range with double bounds still validates this decimal: a negative value fails and any
    /// non-negative value passes. A null value passes because the range check skips null, and the
    /// same applies to MeasurementEveryMin.
    /// </summary>
    [Range(0, double.MaxValue)]
    public decimal? MeasurementEveryPcs { get; set; }

    [Range(0, double.MaxValue)]
    public decimal? MeasurementEveryMin { get; set; }

    public string? Info { get; set; }
    public string? PrintFlag { get; set; }
    public string? Image1 { get; set; }
    public string? Image2 { get; set; }
    public string? Image3 { get; set; }
    public string? TypeName { get; set; }
    public string? TypeValues { get; set; }
    public string? TypeSql { get; set; }
    public string? TypeScript { get; set; }
    public string? Script { get; set; }
    public int? PerSerialNumber { get; set; }
    public int? ColorId { get; set; }

    public string? Bitmap { get; set; }

    public int? RecordingType { get; set; }

    public string? GroupId { get; set; }

    public string? GroupBitmap { get; set; }

    public int? GroupColorId { get; set; }

    /// <summary>
    /// A nullable bool keeps three states, so an unknown value stays null and is not read as false.
    /// </summary>
    public bool? GroupExists { get; set; }

    public string? QcPlan1 { get; set; }
    public string? QcPlan2 { get; set; }
    /// <summary>
    /// Unlike its neighbours this flag is not nullable, so an unset value reads false.
    /// </summary>
    public bool Reference { get; set; }
    public string? QcPlanVersion { get; set; }

    public int? QcReleased { get; set; }

    public int? QcReleasedFromUser { get; set; }

    public string? QcReleasedFromUserName { get; set; }

    public DateTime? QcReleasedDate { get; set; }

    public int? MeasuringRelease { get; set; }
    public int? MeasuringESignature { get; set; }
    public int? MeasuringEvaluationMandatory { get; set; }
    public int? ReleaseBatchnumStatus { get; set; }
    public int? OrderRelease { get; set; }
    public int? OrderESignature { get; set; }
    public int? OrderEvaluationMandatory { get; set; }
    public int? CloseOrderAutomatic { get; set; }
    public int? TransferMandatory { get; set; }
    public int? TransferOnlyReleased { get; set; }
    public int? TransferOnAllWhs { get; set; }

    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? UDF5 { get; set; }
    public string? UDF6 { get; set; }
    public string? UDF7 { get; set; }
    public string? UDF8 { get; set; }
    public string? UDF9 { get; set; }
    public string? UDF10 { get; set; }
    public string? UDF11 { get; set; }
    public string? UDF12 { get; set; }
    public string? UDF13 { get; set; }
    public string? UDF14 { get; set; }
    public string? UDF15 { get; set; }

    /// <summary>
    /// These audit stamps mirror the ERFTSTAMP, ERFUSER, ANDTSTAMP and ANDUSER columns that the
    /// entities below map to Created and Modified properties.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// One row links the pair ItemCode and CustomerId to the pair SubItemCode and SubCustomerId. All
/// four parts form the key, so a given pair can be linked to a given sub pair only once. These
/// columns carry no StringLength, so the model sets no maximum lengths for them.
/// </summary>
[Table("BEAS_QSARTIKELSUB")]
[PrimaryKey(nameof(ItemCode), nameof(CustomerId), nameof(SubItemCode), nameof(SubCustomerId))]
[Auditable("QcInspectionPlanParallelPlan", Category = "QualityControl")]
[NoPermissionResource("Covered by 'qc-inspection-plans'")]
internal class QcInspectionPlanParallelPlanDB
{
    [Column("ItemCode")]
    public required string ItemCode { get; set; }

    /// <summary>
    /// KND_ID is named CustomerId here, as on the other entities in this file.
    /// </summary>
    [Column("KND_ID")]
    public required string CustomerId { get; set; }

    [Column("SubItemCode")]
    public required string SubItemCode { get; set; }

    [Column("SubKnd_Id")]
    public required string SubCustomerId { get; set; }

    [Column("DESCRIPTION")]
    public string? Description { get; set; }

    [Column("FromDate")]
    public DateTime? FromDate { get; set; }

    [Column("ToDate")]
    public DateTime? ToDate { get; set; }

    [Column("CardCode")]
    public string? CardCode { get; set; }

    [Column("RuleId")]
    public string? RuleId { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// Mirrors the parallel plan row and adds three SubPlan fields.
/// </summary>
public class QcInspectionPlanParallelPlanDto
{
    public required string ItemCode { get; set; }
    public required string CustomerId { get; set; }
    public required string SubItemCode { get; set; }
    public required string SubCustomerId { get; set; }
    public string? Description { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public string? CardCode { get; set; }
    public string? RuleId { get; set; }
    /// <summary>
    /// SubPlanInfo, SubPlanBitmap and SubPlanApproved have no counterpart on the parallel plan
    /// entity, so they are not stored through it and stay null unless they are set from another
    /// source.
    /// </summary>
    public string? SubPlanInfo { get; set; }
    public string? SubPlanBitmap { get; set; }
    public int? SubPlanApproved { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// PrimaryKey declares the key as ItemCode, CustomerId and PositionId. The Key and Column Order
/// markings on those properties list the same three parts in the same order, so a change to one
/// must match the other.
/// </summary>
[Table("BEAS_QSARTIKEL")]
[PrimaryKey(nameof(ItemCode), nameof(CustomerId), nameof(PositionId))]
[Auditable("QcInspectionPlanPosition", Category = "QualityControl")]
[NoPermissionResource("Covered by 'qc-inspection-plans'")]
internal class QcInspectionPlanPositionDB
{
    [Key]
    [Column("ItemCode", Order = 0)]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    [Key]
    [Column("KND_ID", Order = 1)]
    [StringLength(20)]
    public required string CustomerId { get; set; }

    /// <summary>
    /// Because PositionId is required and an int, callers must set it explicitly rather than leave
    /// it at the default of 0.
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
    /// Precision 19, 6 maps to a decimal column with 19 digits, 6 of them after the point, which
    /// leaves 13 before it; MinValue and MaxValue use the same scale.
    /// </summary>
    [Column("SOLLWERT")]
    [Microsoft.EntityFrameworkCore.PrecisionAttribute(19, 6)]
    public decimal? TargetValue { get; set; }

    [Column("ME_ID")]
    [StringLength(20)]
    public string? UnitOfMeasure { get; set; }

    [Column("MINIMAL")]
    [Microsoft.EntityFrameworkCore.PrecisionAttribute(19, 6)]
    public decimal? MinValue { get; set; }

    [Column("MAXIMAL")]
    [Microsoft.EntityFrameworkCore.PrecisionAttribute(19, 6)]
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
    /// Condition maps to the TYPVALUE column, so queries written against the table must use that
    /// column name.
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

    [Column("OnlyAllPoReceipt")]
    public int? OnlyAllPoReceipt { get; set; }

    [Column("OnlyAllMeasuredPosition")]
    public int? OnlyAllMeasuredPosition { get; set; }

    [Column("AllwaysAfterError")]
    public int? AllwaysAfterError { get; set; }

    /// <summary>
    /// Each of the fifteen user fields is limited to 100 characters by its StringLength.
    /// </summary>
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
    /// Script has no StringLength, unlike the columns around it, so the model sets no maximum
    /// length for it.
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

/// <summary>
/// Mirrors the position row one to one. Here PositionId is a plain int without required, so a shape
/// built without it reads 0.
/// </summary>
public class QcInspectionPlanPositionDto
{
    public required string ItemCode { get; set; }
    public required string CustomerId { get; set; }
    public int PositionId { get; set; }

    public string? PositionText { get; set; }
    public int? SortId { get; set; }
    public string? QualityStandardId { get; set; }
    public string? Description { get; set; }
    public string? Type { get; set; }
    public decimal? TargetValue { get; set; }
    public string? UnitOfMeasure { get; set; }
    public decimal? MinValue { get; set; }
    public decimal? MaxValue { get; set; }
    public string? Relevant { get; set; }
    public string? PrintFlag { get; set; }
    public string? ToolId { get; set; }
    public string? GroupId { get; set; }
    public string? Bitmap { get; set; }
    public int? ColorId { get; set; }
    public int? ManualRelease { get; set; }
    public int? ReleaseAutomatic { get; set; }
    public string? QcPickList { get; set; }
    public string? Condition { get; set; }
    public string? RuleId { get; set; }
    public string? CardCode { get; set; }
    public int? OnlyAllPoReceipt { get; set; }
    public int? OnlyAllMeasuredPosition { get; set; }
    public int? AllwaysAfterError { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? UDF5 { get; set; }
    public string? UDF6 { get; set; }
    public string? UDF7 { get; set; }
    public string? UDF8 { get; set; }
    public string? UDF9 { get; set; }
    public string? UDF10 { get; set; }
    public string? UDF11 { get; set; }
    public string? UDF12 { get; set; }
    public string? UDF13 { get; set; }
    public string? UDF14 { get; set; }
    public string? UDF15 { get; set; }
    public string? Script { get; set; }

    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// Four-part key of item, customer, ChargeId and FromQuantity, so one item, customer and charge can
/// have several rows that differ only by starting quantity, for example one at 0 and one at 100.
/// </summary>
[Table("BEAS_QSSTICHPROBEN")]
[PrimaryKey(nameof(ItemCode), nameof(CustomerId), nameof(ChargeId), nameof(FromQuantity))]
[Auditable("QcInspectionPlanSampling", Category = "QualityControl")]
[NoPermissionResource("Covered by 'qc-inspection-plans'")]
internal class QcInspectionPlanSamplingDB
{
    [Key]
    [Column("ItemCode", Order = 0)]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    [Key]
    [Column("KND_ID", Order = 1)]
    [StringLength(20)]
    public required string CustomerId { get; set; }

    [Key]
    [Column("CHARGE_ID", Order = 2)]
    [StringLength(40)]
    public required string ChargeId { get; set; }

    /// <summary>
    /// Precision 19, 0 maps to a whole-number column, so a value such as 12.5 cannot be stored with
    /// its fraction. Because this value is part of the key, it must match exactly to identify a
    /// row.
    /// </summary>
    [Key]
    [Column("MENGE", Order = 3)]
    [Microsoft.EntityFrameworkCore.PrecisionAttribute(19, 0)]
    public required decimal FromQuantity { get; set; }

    [Column("TYP")]
    [StringLength(1)]
    public string? Type { get; set; }

    /// <summary>
    /// Unlike FromQuantity, SampleSize keeps 6 digits after the point.
    /// </summary>
    [Column("MESSUNG_ALLE_STK")]
    [Microsoft.EntityFrameworkCore.PrecisionAttribute(19, 6)]
    public decimal? SampleSize { get; set; }

    [Column("INFO")]
    [StringLength(255)]
    public string? Info { get; set; }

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

/// <summary>
/// This shape has no ChargeId, so an instance names only three of the entity's four key parts.
/// FromQuantity is a plain decimal that reads 0 when it is not set.
/// </summary>
public class QcInspectionPlanSamplingDto
{
    public required string ItemCode { get; set; }
    public required string CustomerId { get; set; }
    public decimal FromQuantity { get; set; }
    public string? Type { get; set; }
    public decimal? SampleSize { get; set; }
    public string? Info { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
