/*
 * Maps one measurement row of a quality-control order to the table BEAS_QSFTMESSUNG through Entity
 * Framework Core. Rows are keyed by the same ChargeId, DocumentNumber and NodeId triple that
 * QcOrderDto uses. The PrimaryKey attribute fixes the composite key and its order, and the Key
 * attributes with Column Order 0, 1 and 2 repeat that same sequence. StringLength values set the
 * maximum text lengths EF Core applies to these columns. The class is internal, so only its own
 * assembly can use it directly, and Auditable and NoPermissionResource attach the given names to
 * it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.QcOrder.QcOrderMeasurement;

[Table("BEAS_QSFTMESSUNG")]
[PrimaryKey(nameof(ChargeId), nameof(DocumentNumber), nameof(NodeId))]
[Auditable("QcOrderMeasurement", Category = "QualityControl")]
[NoPermissionResource("Covered by 'qc-orders'")]
internal class QcOrderMeasurementDB
{
    /// <summary>
    /// ChargeId is capped at 80 characters and NodeId at 20. A key value longer than that exceeds
    /// the mapped column length.
    /// </summary>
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

    [Column("SPERRGRUNDID")]
    [StringLength(20)]
    public string? BlockReasonId { get; set; }

    [Column("FERT_MESSUNG")]
    public int? ProductionMeasurement { get; set; }

    [Column("FERT_BELNR_ID")]
    public int? ProductionDocEntry { get; set; }

    [Column("FERT_BELPOS_ID")]
    public int? ProductionPositionId { get; set; }

    [Column("FERT_POS_ID")]
    public int? ProductionPosId { get; set; }
    
    /// <summary>
    /// Limited to a single character, so it holds a one-letter flag or null.
    /// </summary>
    [Column("PRUEFKZ")]
    [StringLength(1)]
    public string? InspectionFlag { get; set; }

    [Column("SPERRGRUND")]
    public string? BlockReason { get; set; }

    [Column("ValuationId")]
    [StringLength(20)]
    public string? ValuationId { get; set; }

    [Column("ValuationText")]
    [StringLength(255)]
    public string? ValuationText { get; set; }
    
    /// <summary>
    /// ReleaseAutomatic and Release are nullable ints, so a column with no value reads as null
    /// rather than 0.
    /// </summary>
    [Column("ReleaseAutomatic")]
    public int? ReleaseAutomatic { get; set; }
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
    
    [Column("DocEntry")]
    public int? DocEntry { get; set; }
    
    [Column("DistNumber")]
    [StringLength(50)]
    public string? DistNumber { get; set; }
    
    /// <summary>
    /// Creation and change stamps are stored in the row itself, and both user columns allow at most
    /// 25 characters.
    /// </summary>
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
    /// <summary>
    /// Only four UDF columns are mapped here, each at most 100 characters.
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
}
