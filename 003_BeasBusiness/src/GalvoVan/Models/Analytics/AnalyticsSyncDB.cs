/*
 * Entity mapping one row of BEASWEB_ANALYTICS_SYNC, which records a sync run's time, status, count
 * of records synced and error text. Its attributes exclude it from auditing and from permission
 * resources.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Analytics;

[Table("BEASWEB_ANALYTICS_SYNC")]
[PrimaryKey(nameof(Id))]
[NotAuditable("Telemetry — analytics sync state")]
[NoPermissionResource("Internal analytics sync state")]
internal class AnalyticsSyncDB
{
    [Key]
    [Column("ID")]
    public int Id { get; set; }

    [Column("SYNCDATE")]
    public DateTime? SyncedAt { get; set; }

    /// <summary>
    /// At most 20 characters, matching the column size.
    /// </summary>
    [Column("STATUS")]
    [StringLength(20)]
    public string? Status { get; set; }

    [Column("RECORDSSYNCED")]
    public int RecordsSynced { get; set; }

    /// <summary>
    /// Error text is capped at 500 characters by the column length.
    /// </summary>
    [Column("ERRORMESSAGE")]
    [StringLength(500)]
    public string? ErrorMessage { get; set; }
}
