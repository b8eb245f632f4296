using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPlanning;

/// <summary>
/// Row of BEAS_FTPLANUNG. Singular name matches the real table.
/// Natural key ("Nummer"): one row per dependency-graph node (operation or mixer).
/// </summary>
// See ProductionCalendarEntryDB for the rationale behind [NotAuditable].
[Microsoft.EntityFrameworkCore.PrimaryKey(nameof(PlanningId), nameof(Number))]
[Table("BEAS_FTPLANUNG")]
[NoPermissionResource("Covered by 'work-order-positions'")]
[NotAuditable("Scheduling output; rewritten wholesale on every capacity run and removed set-based with the position, whose own delete is audited")]
internal class WorkOrderPlanningDB
{
    /// <summary>Planning group (APLANNG_Id). TEXT NOT NULL; values include 'TS_TEST', 'PUGE', 'HBG1'. No FTAPLAN master, so no FK.</summary>
    [Column("PLANNING_ID")]
    [StringLength(20)]
    public required string PlanningId { get; set; }

    /// <summary>
    /// Node natural key (MIXERNR_Id). TEXT gluing the positions of a mixer node, e.g. node 1430 of order 1577 is "1577;1430".
    /// Entity side DocumentLinesHasProductionCalendarEntryTypeNavigation.ProductionOrderMixerNR is UNUSED (0 rows live).
    /// </summary>
    [Column("NUMMER")]
    [StringLength(30)]
    public required string Number { get; set; }

    /// <summary>Production order (FTAPP) this node belongs to.</summary>
    [Column("BELNR_ID")]
    public int DocEntry { get; set; }

    /// <summary>Line number within the production order.</summary>
    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }

    /// <summary>Scheduled operation (FTTPL position) that contributed this row.</summary>
    [Column("POS_ID")]
    public int PosId { get; set; }

    /// <summary>Mixer/coupled partner position; 0 when the node is a plain operation. Singular model, per the no-validation decision.</summary>
    [Column("POS2_ID")]
    public int PosId2 { get; set; }

    /// <summary>Row number within the calculated pool.</summary>
    [Column("ZEILENNUMMER")]
    public int? RowNumber { get; set; }

    /// <summary>Active APS view.</summary>
    [Column("APSVIEW")]
    public int? ApsView { get; set; }

    /// <summary>Structure info text from SAP (150-200 char template, see test 06). Output display field only, not settable as a filter base.</summary>
    [Column("STRUKTURINFO")]
    [StringLength(255)]
    public string? StructureInfo { get; set; }

    /// <summary>Scheduled resource. Joins to WorkOrderPoolDB.ResourceId. There is NO 'packer' filter column; only this and ResourceType exist.</summary>
    [Column("RESOURCE_ID")]
    [StringLength(30)]
    public string? ResourceId { get; set; }

    /// <summary>Resource category: 0 = none/dummy, 1 = machine/capacity, 2 = tool.</summary>
    [Column("RESOURCETYP")]
    [StringLength(1)]
    public string? ResourceType { get; set; }

    /// <summary>Date-overlap flag. ALWAYS 0 live (1493/1493): the scheduler schedules only forward, with no push-back window. That is why no curve exists on screenshots.</summary>
    [Column("TERMINUEBERSCHNEIDUNG")]
    public int? DateOverlap { get; set; }

    /// <summary>Delivery-date-overlap flag.</summary>
    [Column("LIEFERTERMINUEBERSCHNEIDUNG")]
    public int? DeliveryDateOverlap { get; set; }

    /// <summary>Material-requirement flag. 313 of 1,493 rows are 1: the scheduling driver. Handling deliberately left out per the requirements decision.</summary>
    [Column("MATERIALBEDARF")]
    public int? MaterialRequirement { get; set; }

    /// <summary>Total start date. Null on 374 rows (24.9%): the node's capacity can not be computed, so its ZEIT in WorkOrderPoolDB stays the calendar value.</summary>
    [Column("GESAMT_ANFZEIT")]
    public DateTime? TotalStartDate { get; set; }

    /// <summary>Scheduled start.</summary>
    [Column("ANFZEIT")]
    public DateTime? StartDate { get; set; }

    /// <summary>Scheduled end.</summary>
    [Column("ENDZEIT")]
    public DateTime? EndDate { get; set; }

    /// <summary>Total end date.</summary>
    [Column("GESAMT_ENDZEIT")]
    public DateTime? TotalEndDate { get; set; }

    /// <summary>Duration in minutes. Integer unlike the other time-span columns of the same table, which are SMALLDATETIME.</summary>
    [Column("DAUER")]
    public int? DurationMinutes { get; set; }
}
