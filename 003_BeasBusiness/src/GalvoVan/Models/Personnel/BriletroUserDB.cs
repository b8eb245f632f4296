using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GalvoVan.Models.Audit;
using GalvoVan.Models.Permission;

namespace GalvoVan.Models.Personnel;

/// <summary>
/// Persistence row for BRILETRO_BENUTZER (logins list). Read-only reference.
/// </summary>
[NoPermissionResource("Read-only user lookup")]
[Table("BRILETRO_BENUTZER")] // cSpell:disable-line
[NotAuditable("Read-only user lookup")]
internal class BriletroUserDB
{
    /// <summary>
    /// A login id of up to 40 characters, wider than the 20-character PERS_ID in the menu
    /// assignment table.
    /// </summary>
    [Key]
    [Column("BENUTZER_ID")]
    [StringLength(40)]
    public string BenutzerId { get; set; } = null!;

    [Column("ZUSATZTEXT")]
    [StringLength(255)]
    public string? Zusatztext { get; set; }
}
