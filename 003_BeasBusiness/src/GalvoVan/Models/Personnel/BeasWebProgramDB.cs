using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Persistence row for BEAS_WEBPROGRAM — web-program catalog.
/// </summary>
/// <remarks>
/// The table has no audit columns (ERFTSTAMP/ERFUSER/…), so <c>[Auditable]</c> cannot
/// apply; <c>[NotAuditable]</c> with a reason is used instead.
/// </remarks>
[NoPermissionResource("Read-only catalog (Program groups gated by 'personnel')")]
[Table("BEAS_WEBPROGRAM")] // cSpell:disable-line
[NotAuditable("Read-only web-program catalog")]
internal class BeasWebProgramDB
{
    /// <summary>
    /// The key that the menu group, entry and assignment tables reference through their
    /// 20-character PROGRAMID.
    /// </summary>
    [Key]
    [Column("PROGRAMID")]
    [StringLength(20)]
    public string ProgramId { get; set; } = null!;

    /// <summary>Optional long name (VARCHAR(100) NULL).</summary>
    [Column("DESCRIPTION")]
    [StringLength(100)]
    public string? Description { get; set; }

    /// <summary>
    /// Flags are nullable ints, so null stays distinct from 0.
    /// </summary>
    [Column("ACTIVATED")]
    public int? Activated { get; set; }

    [Column("VisibleID")]
    public int? VisibleId { get; set; }

    /// <summary>
    /// A single character, like PERS_TYP.
    /// </summary>
    [Column("CONNECTTYPE")]
    [StringLength(1)]
    public string? ConnectType { get; set; }
}
