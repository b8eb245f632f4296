/*
 * Maps the BEASWEB_ANALYTICS_PAGEVIEWS table, keyed by the integer Id through both PrimaryKey and
 * Key, with nullable string columns capped between 50 and 500 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Analytics;

/// <summary>
/// Telemetry — one row per page view. The public surface exposes
/// <see cref="PageViewDto"/> instead.
/// </summary>
[Table("BEASWEB_ANALYTICS_PAGEVIEWS")]
[PrimaryKey("Id")]
[NotAuditable("Telemetry — page view log")]
[NoPermissionResource("Internal analytics")]
internal class PageViewDB
{
    [Key]
    [Column("ID")]
    public int Id { get; set; }

    [Column("USERCODE")]
    [StringLength(50)]
    public string? UserCode { get; set; }

    [Column("PAGEPATH")]
    [StringLength(500)]
    public string? PagePath { get; set; }

    [Column("PAGETITLE")]
    [StringLength(200)]
    public string? PageTitle { get; set; }

    /// <summary>
    /// Non-nullable int, so a missing duration is stored as 0.
    /// </summary>
    [Column("DURATION")]
    public int Duration { get; set; }

    [Column("VERSION")]
    [StringLength(50)]
    public string? Version { get; set; }

    /// <summary>
    /// VisitId holds up to 50 characters and Route up to 200, shorter than the 500 allowed for
    /// PagePath.
    /// </summary>
    [Column("VISITID")]
    [StringLength(50)]
    public string? VisitId { get; set; }

    [Column("ROUTE")]
    [StringLength(200)]
    public string? Route { get; set; }

    [Column("CREATEDATE")]
    public DateTime? CreatedAt { get; set; }
}
