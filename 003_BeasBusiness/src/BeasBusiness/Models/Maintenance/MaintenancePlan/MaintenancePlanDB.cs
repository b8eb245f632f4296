using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Maintenance.MaintenancePlan;

/// <summary>
/// Composite key: a maintenance number may hold many plans, each PlanId unique within that number.
/// </summary>
[NoPermissionResource("Covered by 'internal-maintenance' and 'external-maintenance'")]
[Auditable(nameof(MaintenancePlan), Category = "Service")]
[Table("BEAS_MAINTENANCE_PLAN")]
[PrimaryKey(nameof(MaintenanceNumber), nameof(PlanId))]
internal class MaintenancePlanDB
{
    [Column("MaintenanceNr")]
    public required int MaintenanceNumber { get; set; }

    [Column("PlanId")]
    [StringLength(20)]
    public required string PlanId { get; set; }

    /// <summary>
    /// Nullable int flag stored in the AKTIV column rather than a bool.
    /// </summary>
    [Column("AKTIV")]
    public int? Active { get; set; }

    [Column("Remarks")]
    [StringLength(255)]
    public string? Remarks { get; set; }

    [Column("SortId")]
    public int? SortId { get; set; }

    /// <summary>
    /// Audit columns use the legacy ERF/AND naming for created and changed.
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
}
