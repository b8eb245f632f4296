/*
 * Entity Framework Core mappings for three menu tables and two lookup tables. The menu tables
 * cover entries that place a program at a numbered position on a menu, menu groups per program,
 * and the menu assigned to a personnel record. The lookup tables are the user table and the
 * web-program catalog. Each class maps one table through Table and Column attributes. The three
 * menu tables declare composite keys with the class-level PrimaryKey attribute, while the user and
 * web-program classes use a single Key property. Only the menu-group class is marked Auditable and
 * carries the ERF/AND creation and modification columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Personnel {

    /// <summary>
    /// Maps to BEAS_MENU_ENTRY — one program slot on a menu (PosID = position).
    /// Composite PK (ProgramId, MenuId, PosId).
    /// </summary>
    [Table("BEAS_MENU_ENTRY")]
    [PrimaryKey(nameof(ProgramId), nameof(MenuId), nameof(PosId))]
    [NotAuditable("Cascade-delete target; full editor deferred")]
    [NoPermissionResource("Covered by 'personnel'")]
    internal class BeasMenuEntryDB
    {
        /// <summary>
        /// Together with MenuId and PosId this forms the key, so one program can appear on the same
        /// menu more than once only at different positions.
        /// </summary>
        [Column("PROGRAMID"), StringLength(20)] public string? ProgramId { get; set; }
        [Column("MENUID"), StringLength(20)] public string? MenuId { get; set; }
        /// <summary>
        /// PosId is a non-nullable int, so an entry built without setting it is stored at position
        /// 0.
        /// </summary>
        [Column("posID")] public int PosId { get; set; }
    }

    /// <summary>
    /// Maps to BEAS_MENU_GROUP — menu groups. Composite PK (ProgramId, MenuId), no surrogate key.
    /// </summary>
    [Table("BEAS_MENU_GROUP")]
    [PrimaryKey(nameof(ProgramId), nameof(MenuId))]
    [Auditable("MenuGroup", Category = "Administration")]
    [NoPermissionResource("Covered by 'personnel'")]
    internal class BeasMenuGroupDB
    {
        /// <summary>
        /// The key is ProgramId plus MenuId, so the same menu id may recur under different programs
        /// but only once within one program.
        /// </summary>
        [Column("PROGRAMID"), StringLength(20)] public string? ProgramId { get; set; }
        [Column("MENUID"), StringLength(20)] public string? MenuId { get; set; }
        [Column("DESCRIPTIONID"), StringLength(255)] public string? DescriptionId { get; set; }
        /// <summary>
        /// ERF columns hold the creation time and user and AND columns the last change. Nothing in
        /// this class fills them.
        /// </summary>
        [Column("ERFTSTAMP")] public DateTime? CreatedTimestamp { get; set; }
        [Column("ERFUSER"), StringLength(25)] public string? CreatedUser { get; set; }
        [Column("ANDTSTAMP")] public DateTime? ModifiedTimestamp { get; set; }
        [Column("ANDUSER"), StringLength(25)] public string? ModifiedUser { get; set; }
    }

    /// <summary>
    /// Maps to BEAS_MENU_PERS — menu↔personnel assignment junction. Composite PK
    /// (ProgramId, PersTyp, PersId); no audit columns.
    /// </summary>
    [Table("BEAS_MENU_PERS")]
    [PrimaryKey(nameof(ProgramId), nameof(PersTyp), nameof(PersId))]
    [NotAuditable("Set-replace junction; no audit columns")]
    [NoPermissionResource("Covered by 'personnel'")]
    internal class BeasMenuPersDB
    {
        /// <summary>
        /// MenuId is not part of the key, so each program, personnel type and personnel id
        /// combination can hold at most one menu row.
        /// </summary>
        [Column("PROGRAMID"), StringLength(20)] public string? ProgramId { get; set; }
        /// <summary>
        /// PersTyp is limited to a single character.
        /// </summary>
        [Column("PERS_TYP"), StringLength(1)] public string? PersTyp { get; set; }
        [Column("PERS_ID"), StringLength(20)] public string? PersId { get; set; }
        [Column("MENUID"), StringLength(20)] public string? MenuId { get; set; }
    }

    /// <summary>
    /// Maps to BEAS_BENUTZER — the user table, used read-only here.
    /// </summary>
    [Table("BEAS_BENUTZER")]
    [NotAuditable("Read-only user lookup")]
    [NoPermissionResource("Read-only user lookup")]
    internal class BeasUserDB
    {
        /// <summary>
        /// BenutzerId is the only key and allows 40 characters, wider than the 25-character ERFUSER
        /// and ANDUSER columns of the menu-group table.
        /// </summary>
        [Key, Column("BENUTZER_ID"), StringLength(40)] public string? BenutzerId { get; set; }
        [Column("ZUSATZTEXT"), StringLength(255)] public string? Zusatztext { get; set; }
    }

    /// <summary>
    /// Maps to BEAS_WEBPROGRAM — the web-program catalog.
    /// </summary>
    [Table("BEAS_WEBPROGRAM")]
    [NotAuditable("Read-only web-program catalog")]
    [NoPermissionResource("Read-only catalog (Program groups gated by 'personnel')")]
    internal class BeasWebProgramDB
    {
        /// <summary>
        /// ProgramId is the catalog key and has the same 20-character width as the ProgramId
        /// columns of the menu tables.
        /// </summary>
        [Key, Column("PROGRAMID"), StringLength(20)] public string? ProgramId { get; set; }
        [Column("DESCRIPTION"), StringLength(100)] public string? Description { get; set; }
        [Column("ACTIVATED")] public int? Activated { get; set; }
        [Column("VisibleID")] public int? VisibleId { get; set; }
        [Column("CONNECTTYPE"), StringLength(1)] public string? ConnectType { get; set; }
    }
}
