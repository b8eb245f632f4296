/*
 * Maps the read-only desktop dictionary table. Each row pairs a source text with its translated
 * Target and a separate UserText for one language. It is excluded from auditing and permissions.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.DesktopTranslation;

/// <summary>
/// Keyed by (LanguageId, Source), so a given source text has at most one row per language.
/// </summary>
[Table("BEAS_SYS_SPRACHEN")]
[PrimaryKey(nameof(LanguageId), nameof(Source))]
[NotAuditable("Read-only desktop dictionary")]
[NoPermissionResource("Desktop translation dictionary; read-only system data")]
internal class DesktopTranslationDB
{
    [Column("SPR_ID")]
    [StringLength(4)]
    public required string LanguageId { get; set; }

    [Column("VON")]
    [StringLength(100)]
    public required string Source { get; set; }

    /// <summary>
    /// Both text columns are nullable, so a row can exist without either translation filled in.
    /// </summary>
    [Column("ZU")]
    [StringLength(255)]
    public string? Target { get; set; }

    [Column("UserText")]
    [StringLength(255)]
    public string? UserText { get; set; }
}
