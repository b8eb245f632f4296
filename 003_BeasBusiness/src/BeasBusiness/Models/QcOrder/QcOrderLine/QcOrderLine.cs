/*
 * Maps QC order position rows to an EF Core entity and defines two DTOs for them, a full read
 * shape and a narrow update shape. Each row is identified by the parent order's three-part key
 * plus a position number. It carries limit and target values, the measured result as a number and
 * as text, and measurement and release audit fields. QcOrderLineDto mirrors every scalar column of
 * the entity under the same name, leaving out only the QcOrder navigation and ModifiedTimestamp,
 * so a new column has to be added to both classes. QcOrderLineUpdateDto holds only six fields:
 * result, valuation, block reason, OK flag and release.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcOrder.QcOrderLine;

/// <summary>
/// The four key columns match the first four key parts of QcOrderAttachmentDB, which adds LineId;
/// no navigation between the two entities is declared here.
/// </summary>
[Table("BEAS_QSFTPOS")]
[PrimaryKey(nameof(ChargeId), nameof(DocumentNumber), nameof(NodeId), nameof(PositionId))]
[NoPermissionResource("Covered by 'qc-orders'")]
[Auditable("QcOrderLine", Category = "QualityControl")]
internal class QcOrderLineDB
{
    [Key, Column("CHARGE_ID", Order = 0)]
    [StringLength(80)]
    public required string ChargeId { get; set; }
    [Key, Column("BELNR_ID", Order = 1)]
    public required int DocumentNumber { get; set; }
    [Key, Column("KND_ID", Order = 2)]
    [StringLength(20)]
    public required string NodeId { get; set; }
    /// <summary>
    /// The attribute names the three dependent properties, which EF Core matches to QcOrderDB's key
    /// by position; because the navigation is required, code that creates a line must set QcOrder
    /// in its object initializer.
    /// </summary>
    [ForeignKey(nameof(ChargeId) + "," + nameof(DocumentNumber) + "," + nameof(NodeId))]
    public virtual required QcOrderDB QcOrder { get; set; }

    /// <summary>
    /// Only the four-part combination is unique, so the same PositionId can recur under different
    /// orders.
    /// </summary>
    [Key, Column("POS_ID", Order = 3)]
    public required int PositionId { get; set; }
    [Column("DocEntry")] public int? DocEntry { get; set; }

    [Column("POS_TEXT")]
    [StringLength(20)]
    public string? PositionText { get; set; }
    [Column("SORT_ID")] public int? SortId { get; set; }

    [Column("QS_ID")]
    [StringLength(50)]
    public string? QualityStandardId { get; set; }

    [Column("BEZ")]
    public string? Description { get; set; }
    /// <summary>
    /// These production references are plain nullable ints with no navigation property, so EF Core
    /// neither loads nor checks the rows they point at.
    /// </summary>
    [Column("FERT_BELNR_ID")] public int? ProductionDocEntry { get; set; }
    [Column("FERT_BELPOS_ID")] public int? ProductionPositionId { get; set; }
    [Column("FERT_POS_ID")] public int? ProductionPosId { get; set; }
    [Column("FERT_MESSUNG")] public int? ProductionMeasurement { get; set; }
    /// <summary>
    /// Precision(19, 6) allows 13 digits before the point and 6 after; MaxValue, TargetValue and
    /// MeasuredValue use the same scale, so all four can be compared at equal precision.
    /// </summary>
    [Column("MINIMAL")]
    [Precision(19, 6)]
    public decimal? MinValue { get; set; }
    [Column("MAXIMAL")]
    [Precision(19, 6)]
    public decimal? MaxValue { get; set; }
    [Column("SOLLWERT")]
    [Precision(19, 6)]
    public decimal? TargetValue { get; set; }
    [Column("QCPickList")]
    [StringLength(255)]
    public string? QcPickList { get; set; }
    [Column("ME_ID")]
    [StringLength(20)]
    public string? UnitOfMeasure { get; set; }
    /// <summary>
    /// The result is held twice, as a decimal here and as text of up to 255 characters in
    /// MeasuredValueText; both are nullable, and nothing in this class ties one to the other.
    /// </summary>
    [Column("MESSWERT")]
    [Precision(19, 6)]
    public decimal? MeasuredValue { get; set; }
    [Column("MESSWERTC")]
    [StringLength(255)]
    public string? MeasuredValueText { get; set; }
    [Column("ManualRelease")] public int? ManualRelease { get; set; }
    [Column("BITMAP")]
    [StringLength(50)]
    public string? Bitmap { get; set; }
    [Column("COLORID")] public int? ColorId { get; set; }
    /// <summary>
    /// Ok, Type, Relevant and PrintFlag are all limited to one character, so each holds a single
    /// code character or null.
    /// </summary>
    [Column("OK")]
    [StringLength(1)]
    public string? Ok { get; set; }
    [Column("TYP")]
    [StringLength(1)]
    public string? Type { get; set; }
    [Column("WKZ_ID")]
    [StringLength(20)]
    public string? ToolId { get; set; }
    [Column("RELEVANT")]
    [StringLength(1)]
    public string? Relevant { get; set; }
    [Column("DRUCKKZ")]
    [StringLength(1)]
    public string? PrintFlag { get; set; }
    [Column("GROUP_ID")]
    [StringLength(20)]
    public string? GroupId { get; set; }
    /// <summary>
    /// Fifteen user-defined columns, each capped at 100 characters and copied one for one into the
    /// DTO.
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
    /// The image columns are strings of up to 100 characters, not binary image data.
    /// </summary>
    [Column("BILD1")]
    [StringLength(100)]
    public string? Image1 { get; set; }
    [Column("BILD2")]
    [StringLength(100)]
    public string? Image2 { get; set; }
    [Column("BILD3")]
    [StringLength(100)]
    public string? Image3 { get; set; }
    /// <summary>
    /// Unlike BlockReasonId next to it, BlockReason has no StringLength, so the model places no
    /// length limit on it.
    /// </summary>
    [Column("SPERRGRUND")] public string? BlockReason { get; set; }
    [Column("SPERRGRUNDID")]
    [StringLength(20)]
    public string? BlockReasonId { get; set; }
    [Column("ValuationId")]
    [StringLength(20)]
    public string? ValuationId { get; set; }
    [Column("ValuationText")]
    [StringLength(255)]
    public string? ValuationText { get; set; }
    [Column("MeasurementPersId")]
    [StringLength(20)]
    public string? MeasurementPersonId { get; set; }
    [Column("MeasurementPersName")]
    [StringLength(50)]
    public string? MeasurementPersonName { get; set; }
    [Column("MeasurementStationId")]
    [StringLength(50)]
    public string? MeasurementStationId { get; set; }
    /// <summary>
    /// Measurement and release each record a person id and name, a station id and a date as
    /// separate nullable columns.
    /// </summary>
    [Column("MeasurementDate")] public DateTime? MeasurementDate { get; set; }
    [Column("ReleaseAutomatic")] public int? ReleaseAutomatic { get; set; }
    /// <summary>
    /// Release is an int? here but a bool? in QcOrderLineUpdateDto, so applying an update needs a
    /// conversion between the two.
    /// </summary>
    [Column("Release")] public int? Release { get; set; }
    [Column("ReleasePersId")]
    [StringLength(20)]
    public string? ReleasePersonId { get; set; }
    [Column("ReleasePersName")]
    [StringLength(50)]
    public string? ReleasePersonName { get; set; }
    [Column("ReleaseStationId")]
    [StringLength(50)]
    public string? ReleaseStationId { get; set; }
    [Column("ReleaseDate")] public DateTime? ReleaseDate { get; set; }
    [Column("ANDTSTAMP")] public DateTime? ModifiedTimestamp { get; set; }
}

/// <summary>
/// Read shape of one line: the four key parts are required, so a DTO can't be built without its
/// full identity, while every other field stays nullable as in the table.
/// </summary>
public class QcOrderLineDto
{
    public required string ChargeId { get; set; }
    public required int DocumentNumber { get; set; }
    public required string NodeId { get; set; }
    public required int PositionId { get; set; }
    public int? DocEntry { get; set; }
    public string? PositionText { get; set; }
    public int? SortId { get; set; }
    public string? QualityStandardId { get; set; }
    public string? Description { get; set; }
    public int? ProductionDocEntry { get; set; }
    public int? ProductionPositionId { get; set; }
    public int? ProductionPosId { get; set; }
    public int? ProductionMeasurement { get; set; }
    public decimal? MinValue { get; set; }
    public decimal? MaxValue { get; set; }
    public decimal? TargetValue { get; set; }
    public string? QcPickList { get; set; }
    public string? UnitOfMeasure { get; set; }
    public decimal? MeasuredValue { get; set; }
    public string? MeasuredValueText { get; set; }
    public int? ManualRelease { get; set; }
    public string? Bitmap { get; set; }
    public int? ColorId { get; set; }
    public string? Ok { get; set; }
    public string? Type { get; set; }
    public string? ToolId { get; set; }
    public string? Relevant { get; set; }
    public string? PrintFlag { get; set; }
    public string? GroupId { get; set; }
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
    public string? Image1 { get; set; }
    public string? Image2 { get; set; }
    public string? Image3 { get; set; }
    public string? BlockReason { get; set; }
    public string? BlockReasonId { get; set; }
    public string? ValuationId { get; set; }
    public string? ValuationText { get; set; }
    public string? MeasurementPersonId { get; set; }
    public string? MeasurementPersonName { get; set; }
    public string? MeasurementStationId { get; set; }
    public DateTime? MeasurementDate { get; set; }
    public int? ReleaseAutomatic { get; set; }
    public int? Release { get; set; }
    public string? ReleasePersonId { get; set; }
    public string? ReleasePersonName { get; set; }
    public string? ReleaseStationId { get; set; }
    public DateTime? ReleaseDate { get; set; }
}

/// <summary>
/// All six fields are nullable and the type has no key, so the line to change must be identified
/// separately, and the type alone can't tell an omitted field from one that is meant to be cleared.
/// </summary>
public class QcOrderLineUpdateDto
{
    public decimal? MeasuredValue { get; set; }
    public string? MeasuredValueText { get; set; }
    public string? ValuationId { get; set; }
    public string? BlockReasonId { get; set; }
    public string? Ok { get; set; }
    /// <summary>
    /// A bool? here against the entity's int? Release column.
    /// </summary>
    public bool? Release { get; set; }
}
