using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Persistence row for BEAS_MENU_ENTRY – an ordered reference from a menu group to a program
/// via its <c>PROGRAMID</c> string. Not audited.
/// </summary>
[NoPermissionResource("Covered by 'personnel'")]
[Table("BEAS_MENU_ENTRY")] // cSpell:disable-line
[PrimaryKey(nameof(ProgramId), nameof(MenuId), nameof(PosId))]
[NotAuditable("Cascade-delete target; full editor deferred")]
internal class BeasMenuEntryDB
{
    /// <summary>
    /// The key is program, menu and position together.
    /// </summary>
    [Column("PROGRAMID")]
    [StringLength(20)]
    public string ProgramId { get; set; } = null!;

    [Column("MENUID")]
    [StringLength(20)]
    public string MenuId { get; set; } = null!;

    /// <summary>
    /// Because the position is in the key, one menu of a program can hold a given position only
    /// once. The column name is lower-case "posID".
    /// </summary>
    [Column("posID")]
    public int PosId { get; set; }
}
