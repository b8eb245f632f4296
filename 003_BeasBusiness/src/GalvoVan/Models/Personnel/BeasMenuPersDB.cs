using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Persistence row for BEAS_MENU_PERS – assigns a menu group to a group/person
/// (<c>PERS_TYP</c> G|P, <c>PERS_ID</c> login). Not audited (junction, no audit columns).
/// </summary>
[NoPermissionResource("Covered by 'personnel'")]
[Table("BEAS_MENU_PERS")] // cSpell:disable-line
[PrimaryKey(nameof(ProgramId), nameof(PersTyp), nameof(PersId))]
[NotAuditable("Set-replace junction; no audit columns")]
internal class BeasMenuPersDB
{
    /// <summary>
    /// With the key on program, type and person, each group or person has at most one menu group
    /// per program.
    /// </summary>
    [Column("PROGRAMID")]
    [StringLength(20)]
    public string ProgramId { get; set; } = null!;

    /// <summary>
    /// One character, G for a group or P for a person.
    /// </summary>
    [Column("PERS_TYP")]
    [StringLength(1)]
    public string PersTyp { get; set; } = null!;

    [Column("PERS_ID")]
    [StringLength(20)]
    public string PersId { get; set; } = null!;

    /// <summary>
    /// MenuId is outside the key, so reassigning a menu changes this column on the existing row.
    /// </summary>
    [Column("MENUID")]
    [StringLength(20)]
    public string MenuId { get; set; } = null!;
}
