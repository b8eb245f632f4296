/*
 * EF Core entity for one history entry of a maintenance record, audited under Service. Rows are
 * keyed by maintenance number plus HistoryCounter, so each entry for the same record needs a
 * distinct counter.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Maintenance.MaintenanceHistory;

[NoPermissionResource("Covered by 'internal-maintenance' and 'external-maintenance'")]
[Auditable(nameof(MaintenanceHistory), Category = "Service")]
[Table("BEAS_MAINTENANCE_HISTORY")]
[PrimaryKey(nameof(MaintenanceNumber), nameof(HistoryCounter))]
internal class MaintenanceHistoryDB
{
    [Column("MaintenanceNr")]
    public required int MaintenanceNumber { get; set; }

    [Column("HistoryCounter")]
    public required int HistoryCounter { get; set; }

    /// <summary>
    /// Same length as the PlanId key of MaintenancePlanDB, so a plan ID fits here unchanged.
    /// </summary>
    [Column("PlanId")]
    [StringLength(20)]
    public string? PlanId { get; set; }

    [Column("DocEntry")]
    public int? DocEntry { get; set; }

    [Column("DATUMID")]
    public DateTime? EventTimestamp { get; set; }

    /// <summary>
    /// Stored as a plain nullable int with no enum mapping.
    /// </summary>
    [Column("HistoryTyp")]
    public int? HistoryType { get; set; }

    [Column("Remarks")]
    [StringLength(200)]
    public string? Remarks { get; set; }

    /// <summary>
    /// FromItem/ToItem and FromDate/ToDate are nullable pairs, so an entry can carry a range, one
    /// bound or none.
    /// </summary>
    [Column("FromItem")]
    public int? FromItem { get; set; }

    [Column("ToItem")]
    public int? ToItem { get; set; }

    [Column("FromDate")]
    public DateTime? FromDate { get; set; }

    [Column("ToDate")]
    public DateTime? ToDate { get; set; }

    [Column("DocumentNumber")]
    public int? DocumentNumber { get; set; }

    /// <summary>
    /// Creation and last-change stamps, with user names capped at 25 characters.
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
