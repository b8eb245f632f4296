using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Menu;

/// <summary>
/// Web-server assignment of a menu preset to a user or group (BEASWEB_MENU_ASSIGNMENT). Tier 2:
/// the authored base menu assigned to a role group. PK (TargetType, TargetId);
/// TargetType: 'G' = user group (TargetId = PWD_PROF.PROFID), 'U' = user (TargetId = PWD_USR.USERCODE).
/// </summary>
[Table("BEASWEB_MENU_ASSIGNMENT")]
[PrimaryKey(nameof(TargetType), nameof(TargetId))]
[Auditable("MenuAssignment", Category = "Administration")]
[NoPermissionResource("Gated via controller (menu-management)")]
internal class MenuAssignmentDB
{
    /// <summary>'G' = group, 'U' = user.</summary>
    [Column("TARGETTYPE")]
    [StringLength(1)]
    public required string TargetType { get; set; }

    /// <summary>
    /// Holds a group PROFID or a user USERCODE depending on TargetType; up to 50 characters.
    /// </summary>
    [Column("TARGETID")]
    [StringLength(50)]
    public required string TargetId { get; set; }

    /// <summary>
    /// Names a preset by id; up to 100 characters, the same length as the preset key.
    /// </summary>
    [Column("PRESETID")]
    [StringLength(100)]
    public required string PresetId { get; set; }

    /// <summary>Higher wins when both a group and a user assignment exist.</summary>
    [Column("PRIORITY")]
    public int Priority { get; set; } = 0;

    /// <summary>
    /// Nullable change stamp; rows without it are still valid.
    /// </summary>
    [Column("MODIFIED")]
    public DateTime? Modified { get; set; }
}

/// <summary>
/// Reusable main-menu preset (BEASWEB_MENU_PRESET). Catalogue of named base menu configurations.
/// Group assignment is held by <see cref="MenuAssignmentDB"/>.
/// ConfigJson = { base:[{type,id,paths?}], overlay:{addLeaf:[],hide:[]} }.
/// </summary>
[Table("BEASWEB_MENU_PRESET")]
[PrimaryKey(nameof(PresetId))]
[Auditable("MenuPreset", Category = "Administration")]
[PermissionResource("menu-management", Category = "Administration", Module = "Menu",
    Description = "Manage main-menu presets and their assignment to users and groups")]
internal class MenuPresetDB
{
    /// <summary>
    /// Preset key, referenced by assignments through PresetId.
    /// </summary>
    [Key]
    [Column("PRESETID")]
    [StringLength(100)]
    public required string PresetId { get; set; }

    [Column("NAME")]
    [StringLength(100)]
    public required string Name { get; set; }

    /// <summary>
    /// Null is allowed in the table, while the DTO carries an empty string by default, so mapping
    /// has to decide how null becomes text.
    /// </summary>
    [Column("CONFIGJSON")]
    public string? ConfigJson { get; set; }

    [Column("CREATEDBY")]
    [StringLength(50)]
    public string? CreatedBy { get; set; }

    [Column("MODIFIED")]
    public DateTime? Modified { get; set; }
}

/// <summary>
/// One user's override on their effective menu (BEASWEB_MENU_USER_PREF). Written only where the
/// user has explicitly saved a layout — no row = the user sees the admin-defined default and has not
/// personalised (either no preset assigned, or they have not saved their own). The user may add leaves and
/// hide any item (including containers or whole groups), so every granted permission remains reachable —
/// nothing trims from this view. OverrideJson = { addLeaf:[], hide:[] } (entity keys MVC_NAV:<areaId> /
/// MVC_LEAF:<controller>); optional "topMenuOrder" / "dashboardOrder" arrays are the user's saved order of
/// permitted top-menu controllers / dashboard widgets — applied only when the user has their own
/// personalisation (an admin Force Menu does not reorder), else the default order is used.
/// </summary>
[Table("BEASWEB_MENU_USER_PREF")]
[PrimaryKey(nameof(UserCode))]
[NotAuditable("UI preferences (per-user menu overlay)")]
[NoPermissionResource("Per-user menu personalisation; user-owned")]
internal class MenuUserPrefDB
{
    /// <summary>
    /// One row per user at most, since the user code is the whole key.
    /// </summary>
    [Key]
    [Column("USERCODE")]
    [StringLength(50)]
    public required string UserCode { get; set; }

    /// <summary>
    /// Nullable; an absent row and a row with null JSON are two distinct states for readers.
    /// </summary>
    [Column("OVERRIDEJSON")]
    public string? OverrideJson { get; set; }

    [Column("MODIFIED")]
    public DateTime? Modified { get; set; }
}
