using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.BeasKalender;

/// <summary>
/// Entity model for BEAS_KALENDER table — BEAS's own working calendar.
/// One Beas row per calendar date; reading by DateId is a key lookup.
///
/// Base BEAS defines BEAS_KALENDER as a READ VIEW over SAP's OCLDY (the SAP
/// calendar): HOLIDAYTYPE → TAGMUSTER_ID, HOLIDAY → ARBEITSTAG, FYEAR + WDATE
/// → DATUM_ID.
/// READ-ONLY by design — never a write target.
/// </summary>
[Table("BEAS_KALENDER")]
[PrimaryKey(nameof(DateId))]
[NotAuditable("Reference data — read-only working calendar.")]
[PermissionResource("calendars", ReadOnly = true, Category = "Master Data", Module = "SAP Lookups")]
internal class BeasKalenderDB
{
    /// <summary>
    /// A DateTime key means lookups must match the stored value exactly; a date carrying a time
    /// part will find no row.
    /// </summary>
    [Key]
    [Column("DATUM_ID")]
    public DateTime DateId { get; set; }

    /// <summary>
    /// Nullable decimal; a null here is not the same as a zero working share.
    /// </summary>
    [Column("ARBEITSTAG")]
    public decimal? WorkPercentage { get; set; }

    /// <summary>
    /// Not exposed in BeasKalenderDto, so the day pattern stays on the server side.
    /// </summary>
    [Column("TAGMUSTER_ID")]
    [StringLength(20)]
    public string? TagmusterId { get; set; }
}
