/*
 * Maps one row of table BEAS_QSFTPOS, a single line of a QC order, for Entity Framework Core. A
 * line is keyed by four columns: the owning order's ChargeId, DocumentNumber and NodeId plus its
 * own PositionId. The first three also form the foreign key to QcOrderDB through the QcOrder
 * navigation. The remaining columns hold specification, measurement, valuation and release data,
 * mostly nullable with length or precision limits.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.QcOrder.QcOrderLine;

/// <summary>
/// The PrimaryKey attribute fixes the key order ChargeId, DocumentNumber, NodeId, PositionId, and
/// the Column Order values 0 to 3 on the properties follow the same order, so a reordering has to
/// change both places.
/// </summary>
[Table("BEAS_QSFTPOS")]
[PrimaryKey(nameof(ChargeId), nameof(DocumentNumber), nameof(NodeId), nameof(PositionId))]
[Auditable("QcOrderLine", Category = "QualityControl")]
[NoPermissionResource("Covered by 'qc-orders'")]
internal class QcOrderLineDB
{
    [Key]
    [Column("CHARGE_ID", Order = 0)]
    [StringLength(80)]
    public required string ChargeId { get; set; }

    [Key]
    [Column("BELNR_ID", Order = 1)]
    public required int DocumentNumber { get; set; }

    [Key]
    [Column("KND_ID", Order = 2)]
    [StringLength(20)]
    public required string NodeId { get; set; }

    /// <summary>
    /// EF Core pairs these three names with QcOrderDB's key by position, so their count and order
    /// must match that key; because the navigation is required, creating a line needs the parent
    /// object set as well as the key values.
    /// </summary>
    [ForeignKey($"{nameof(ChargeId)},{nameof(DocumentNumber)},{nameof(NodeId)}")]
    public virtual required QcOrderDB QcOrder { get; set; }

    /// <summary>
    /// Only this fourth key part differs between lines of the same order, so it must be unique
    /// within one ChargeId, DocumentNumber and NodeId combination.
    /// </summary>
    [Key]
    [Column("POS_ID", Order = 3)]
    public required int PositionId { get; set; }

    [Column("DocEntry")]
    public int? DocEntry { get; set; }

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

    /// <summary>
    /// These four production references appear here and in QcOrderLineDto but in neither the
    /// definition nor the update DTO.
    /// </summary>
    [Column("FERT_BELNR_ID")]
    public int? ProductionDocEntry { get; set; }

    [Column("FERT_BELPOS_ID")]
    public int? ProductionPositionId { get; set; }

    [Column("FERT_POS_ID")]
    public int? ProductionPosId { get; set; }

    [Column("FERT_MESSUNG")]
    public int? ProductionMeasurement { get; set; }

    /// <summary>
    /// Precision 19 with scale 6 leaves 13 digits before the decimal point and 6 after, so
    /// 1234567890123.123456 fits while 0.1234567 has one fractional digit more than the column
    /// keeps.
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
    /// The numeric reading and its text form are separate columns, so a line can carry either one,
    /// both or neither.
    /// </summary>
    [Column("MESSWERT")]
    [Precision(19, 6)]
    public decimal? MeasuredValue { get; set; }

    [Column("MESSWERTC")]
    [StringLength(255)]
    public string? MeasuredValueText { get; set; }

    [Column("ManualRelease")]
    public int? ManualRelease { get; set; }

    [Column("BITMAP")]
    [StringLength(50)]
    public string? Bitmap { get; set; }

    [Column("COLORID")]
    public int? ColorId { get; set; }

    /// <summary>
    /// Ok, Type, Relevant and PrintFlag are single-character codes, and QcOrderLineDefinitionDto
    /// applies the same limit to the last three.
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
    /// Fifteen free-text slots of up to 100 characters each; QcOrderLineDefinitionDto lets callers
    /// set only UDF1 to UDF4.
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
    /// No length is declared for the block reason text, unlike its 20-character id.
    /// </summary>
    [Column("SPERRGRUND")]
    public string? BlockReason { get; set; }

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

    [Column("MeasurementDate")]
    public DateTime? MeasurementDate { get; set; }

    [Column("ReleaseAutomatic")]
    public int? ReleaseAutomatic { get; set; }

    /// <summary>
    /// Release is an int? column, whereas QcOrderLineUpdateDto carries it as bool?, so the value
    /// has to be converted between the two forms.
    /// </summary>
    [Column("Release")]
    public int? Release { get; set; }

    [Column("ReleasePersId")]
    [StringLength(20)]
    public string? ReleasePersonId { get; set; }

    [Column("ReleasePersName")]
    [StringLength(50)]
    public string? ReleasePersonName { get; set; }

    [Column("ReleaseStationId")]
    [StringLength(50)]
    public string? ReleaseStationId { get; set; }

    [Column("ReleaseDate")]
    public DateTime? ReleaseDate { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}
