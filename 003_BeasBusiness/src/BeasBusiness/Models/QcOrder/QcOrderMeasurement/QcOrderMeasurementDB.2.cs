/*
 * Maps one measurement row per QC order to an EF Core entity that is keyed only by the order's
 * three-part key, so each order has at most one such row. The row holds order-level block reason,
 * valuation and release fields, which QcOrderLineDB also carries for each position, plus audit
 * columns for creation and change. Unlike the line and attachment entities, it declares no
 * navigation to QcOrderDB.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcOrder.QcOrderMeasurement;

[Table("BEAS_QSFTMESSUNG")]
[PrimaryKey(nameof(ChargeId), nameof(DocumentNumber), nameof(NodeId))]
[NoPermissionResource("Covered by 'qc-orders'")]
[Auditable("QcOrderMeasurement", Category = "QualityControl")]
internal class QcOrderMeasurementDB
{
    [Key, Column("CHARGE_ID", Order = 0)]
    [StringLength(80)]
    public required string ChargeId { get; set; }
    [Key, Column("BELNR_ID", Order = 1)]
    public required int DocumentNumber { get; set; }
    [Key, Column("KND_ID", Order = 2)]
    [StringLength(20)]
    public required string NodeId { get; set; }

    [Column("SPERRGRUNDID")]
    [StringLength(20)]
    public string? BlockReasonId { get; set; }

    [Column("FERT_MESSUNG")]
    public int? ProductionMeasurement { get; set; }
    [Column("PRUEFKZ")]
    [StringLength(1)]
    public string? InspectionFlag { get; set; }
    /// <summary>
    /// The block reason text is capped at 200 characters here, while the same SPERRGRUND column on
    /// the line entity has no limit.
    /// </summary>
    [Column("SPERRGRUND")]
    [StringLength(200)]
    public string? BlockReason { get; set; }
    [Column("ValuationId")]
    [StringLength(20)]
    public string? ValuationId { get; set; }
    [Column("ValuationText")]
    [StringLength(255)]
    public string? ValuationText { get; set; }
    [Column("ReleaseAutomatic")] public int? ReleaseAutomatic { get; set; }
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
    [Column("DocEntry")] public int? DocEntry { get; set; }
    [Column("DistNumber")]
    [StringLength(50)]
    public string? DistNumber { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }
    /// <summary>
    /// CreatedUser and ModifiedUser allow 25 characters here, half the 50 allowed for the
    /// same-named columns on the attachment entity.
    /// </summary>
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}
