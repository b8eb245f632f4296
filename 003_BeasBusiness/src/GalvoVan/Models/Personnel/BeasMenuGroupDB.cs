/*
 * Maps the menu-group header table, keyed by program plus group id, so the same group id can occur
 * once under each program. Each row holds an optional description and created and modified stamps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Persistence row for BEAS_MENU_GROUP – menu group header scoped by <c>PROGRAMID</c>
/// (composite PK with <c>MENUID</c>). Audited.
/// </summary>
[NoPermissionResource("Covered by 'personnel'")]
[Table("BEAS_MENU_GROUP")] // cSpell:disable-line
[PrimaryKey(nameof(ProgramId), nameof(MenuId))]
[Auditable("MenuGroup", Category = "Administration")]
internal class BeasMenuGroupDB
{
    [Column("PROGRAMID")]
    [StringLength(20)]
    public string ProgramId { get; set; } = null!;

    [Column("MENUID")]
    [StringLength(20)]
    public string MenuId { get; set; } = null!;

    /// <summary>
    /// Up to 255 characters and nullable, so a group may have no description.
    /// </summary>
    [Column("DESCRIPTIONID")]
    [StringLength(255)]
    public string? DescriptionId { get; set; }

    /// <summary>
    /// Created and modified stamps come as pairs, a nullable time plus a user name of at most 25
    /// characters.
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
