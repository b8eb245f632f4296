using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.MrpWorkOrderLink;

/// <summary>
/// Link between an MRP run's demand line and the work order it produced —
/// table BEAS_MRP_FAG. Identified by (NR, Line).
///
/// Non-auditable because the MRP run rewrites these rows on every run.
/// Covered by the MRP scenario permissions and deleted with its scenario.
/// </summary>
[NoPermissionResource("Covered by 'mrp-scenarios' (deleted with its scenario)")]
[Table("BEAS_MRP_FAG")]
[PrimaryKey(nameof(ScenarioId), nameof(Line))]
[NotAuditable("MRP run output linking a scenario's demands to work orders; rewritten on every MRP run")]
internal class MrpWorkOrderLinkDB
{
    /// <summary>The MRP scenario this link belongs to — SAP field NR. Part of the primary key.</summary>
    [Key]
    [Column("NR")]
    public int ScenarioId { get; set; }

    /// <summary>Line of the demand — SAP field Line. Part of the primary key.</summary>
    [Key]
    [Column("Line")]
    public int Line { get; set; }

    /// <summary>Delivery date — SAP field LFGDATE.</summary>
    [Column("LFGDATE")]
    public DateTime? DeliveryDate { get; set; }

    /// <summary>Type of the demand — SAP field TYP.</summary>
    [Column("TYP")]
    [StringLength(1)]
    public string? Type { get; set; }

    /// <summary>Description — SAP field BESCHREIBUNG.</summary>
    [Column("BESCHREIBUNG")]
    [StringLength(100)]
    public string? Description { get; set; }

    /// <summary>Activity — SAP field TAETIGKEIT.</summary>
    [Column("TAETIGKEIT")]
    [StringLength(255)]
    public string? Activity { get; set; }

    /// <summary>DocEntry of the work order — SAP field BELNR_ID.</summary>
    [Column("BELNR_ID")]
    public int? WorkOrderDocEntry { get; set; }

    /// <summary>Line number of the work-order position — SAP field BELPOS_ID.</summary>
    [Column("BELPOS_ID")]
    public int? WorkOrderLineNumber { get; set; }

    /// <summary>PositionId of the work order — SAP field POS_ID.</summary>
    [Column("POS_ID")]
    public int? PositionId { get; set; }

    /// <summary>Source document type — SAP field DocType.</summary>
    [Column("DocType")]
    [StringLength(1)]
    public string? DocType { get; set; }

    /// <summary>Source document entry — SAP field DocEntry.</summary>
    [Column("DocEntry")]
    public int? DocEntry { get; set; }

    /// <summary>Source document's line number — SAP field LineNum.</summary>
    [Column("LineNum")]
    public int? LineNum { get; set; }

    /// <summary>Item number — SAP field ItemCode.</summary>
    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    /// <summary>Item version — SAP field ItemVersion.</summary>
    [Column("ItemVersion")]
    [StringLength(20)]
    public string? ItemVersion { get; set; }

    /// <summary>Associated operation — SAP field AFO.</summary>
    [Column("AFO")]
    public int? Operation { get; set; }

    /// <summary>Quantity — SAP field Quantity.</summary>
    [Column("Quantity")]
    [Precision(19, 6)]
    public decimal? Quantity { get; set; }

    /// <summary>Order quantity — SAP field ORDERQTY.</summary>
    [Column("ORDERQTY")]
    [Precision(19, 6)]
    public decimal? OrderQuantity { get; set; }
}
