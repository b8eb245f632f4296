using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.MrpResource;

/// <summary>
/// One row per position within an MRP scenario; the composite key means a scenario's rows are
/// replaced as a set when MRP reruns.
/// </summary>
[Table("BEAS_MRP_RESOURCE")]
[PrimaryKey(nameof(ScenarioId), nameof(Position))]
[NotAuditable("MRP run result rows; rewritten on every MRP run")]
[NoPermissionResource("Covered by 'mrp-scenarios' (MRP Resource Utilization view)")]
internal class MrpResourceDB
{
    /// <summary>
    /// Scenario number shared with the other MRP tables for the same run.
    /// </summary>
    [Column("NR")]
    public int ScenarioId { get; set; }

    [Column("POS")]
    public int Position { get; set; }

    [Column("RESOURCE_ID")]
    [StringLength(40)]
    public required string ResourceCode { get; set; }

    [Column("RESOURCEGROUP")]
    [StringLength(30)]
    public string? ResourceGroup { get; set; }

    // e.g. "Capacity: X min, Forecast utilization: Y min"
    [Column("INFO")]
    [StringLength(200)]
    public string? Info { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    /// <summary>
    /// Nullable, so code reading it must treat a missing value as its own case rather than as zero.
    /// </summary>
    [Column("FIXPLANNED")]
    public int? FixPlanned { get; set; }

    // L (load) or D (deadline)
    [Column("Source")]
    [StringLength(1)]
    public string? Source { get; set; }

    /// <summary>
    /// Minutes of load booked against the resource; together with PlannedDate and PlannedDateTo it
    /// places the load in time.
    /// </summary>
    [Column("PLANNEDTIME")]
    public int? PlannedMinutes { get; set; }

    [Column("PLANNEDCW")]
    public int? PlannedCalendarWeek { get; set; }

    // Date on which the load becomes capacity-relevant (load) or row creation date (deadline)
    [Column("PLANNEDDATE")]
    public DateTime? PlannedDate { get; set; }

    // End of the load interval (loads only)
    [Column("PLANNEDDATETO")]
    public DateTime? PlannedDateTo { get; set; }
}
