/*
 * Maps the BEASWEB_ANALYTICS_DAILY rollup table, holding per-day counters as non-nullable ints and
 * a one-character Synced flag that DailyAnalyticsDto exposes as a bool.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Analytics;

/// <summary>
/// Telemetry — daily rollup snapshot for a single calendar day.
/// </summary>
[Table("BEASWEB_ANALYTICS_DAILY")]
[PrimaryKey("Id")]
[NotAuditable("Telemetry — daily analytics rollup")]
[NoPermissionResource("Internal analytics aggregation")]
internal class DailyAnalyticsDB
{
    [Key]
    [Column("ID")]
    public int Id { get; set; }

    [Column("DATE")]
    public DateTime Date { get; set; }

    [Column("UNIQUEUSERS")]
    public int UniqueUsers { get; set; }

    [Column("TOTALLOGINS")]
    public int TotalLogins { get; set; }

    [Column("TOTALPAGEVIEWS")]
    public int TotalPageViews { get; set; }

    [Column("TOTALAPICALLS")]
    public int TotalApiCalls { get; set; }

    [Column("TOTALCREATES")]
    public int TotalCreates { get; set; }

    [Column("TOTALUPDATES")]
    public int TotalUpdates { get; set; }

    [Column("TOTALDELETES")]
    public int TotalDeletes { get; set; }

    /// <summary>
    /// Precision(10,2) allows ten digits with two after the point, so the largest value is
    /// 99999999.99 minutes.
    /// </summary>
    [Column("AVGSESSIONMIN")]
    [Precision(10, 2)]
    public decimal AvgSessionDurationMinutes { get; set; }

    /// <summary>
    /// Non-nullable one-character string initialised with null!, so it must be assigned before
    /// saving.
    /// </summary>
    [Column("SYNCED")]
    [StringLength(1)]
    public string Synced { get; set; } = null!;
}
