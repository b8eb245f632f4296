/*
 * Maps main-menu presets, the assignment of a preset to a user or a group, and per-user menu
 * overrides to BEASWEB_ tables through EF Core. Each of the three entities has a matching public
 * DTO. EffectiveMenuDto adds the resolved result for one user: which preset applies, whether it is
 * a SYSTEM:* built-in, and whether it came from a user assignment, a group assignment or no
 * assignment. Presets keep their menu layout as a JSON string that these classes store without
 * parsing.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Models.Menu;

// ---- Entities (DB names are BEASWEB_ prefixed) ----

[Table("BEASWEB_MENU_PRESET")]
[PrimaryKey(nameof(PresetId))]
[Auditable("MenuPreset", Category = "Administration")]
[BeasBusiness.Models.Permission.PermissionResource(
    "menu-management",
    Module = "Menu",
    Category = "Administration",
    Description = "Manage main-menu presets and their assignment to users and groups")]
class MenuPresetDB
{
    [Key]
    [Column("PRESETID")]
    [StringLength(100)]
    public required string PresetId { get; set; }

    [Column("NAME")]
    [StringLength(100)]
    public required string Name { get; set; }

    /// <summary>JSON array of MenuGroup. Null for the SYSTEM:* built-ins.</summary>
    [Column("CONFIGJSON")]
    public string? ConfigJson { get; set; }

    [Column("CREATEDBY")]
    [StringLength(50)]
    public string? CreatedBy { get; set; }

    [Column("MODIFIED")]
    public DateTime? Modified { get; set; }
}

/// <summary>
/// The composite key on TargetType and TargetId allows at most one assignment row per user and per
/// group, however many presets exist.
/// </summary>
[Table("BEASWEB_MENU_ASSIGNMENT")]
[PrimaryKey(nameof(TargetType), nameof(TargetId))]
[Auditable("MenuAssignment", Category = "Administration")]
[BeasBusiness.Models.Permission.NoPermissionResource("Gated via controller (menu-management)")]
class MenuAssignmentDB
{
    /// <summary>U = user, G = group.</summary>
    [Column("TARGETTYPE")]
    [StringLength(1)]
    public required string TargetType { get; set; }

    /// <summary>CODEMASTER APP (e.g. "DE") for users, personnel-group id for groups.</summary>
    [Column("TARGETID")]
    [StringLength(50)]
    public required string TargetId { get; set; }

    [Column("PRESETID")]
    [StringLength(100)]
    public required string PresetId { get; set; }

    /// <summary>
    /// Priority is a plain int with no range set here.
    /// </summary>
    [Column("PRIORITY")]
    public int Priority { get; set; }

    [Column("MODIFIED")]
    public DateTime? Modified { get; set; }
}

/// <summary>
/// UserCode is the sole key, so each user has at most one override row.
/// </summary>
[Table("BEASWEB_MENU_USER_PREF")]
[PrimaryKey(nameof(UserCode))]
[NotAuditable("UI preferences (per-user menu overlay)")]
[BeasBusiness.Models.Permission.NoPermissionResource("Per-user menu personalisation; user-owned")]
class MenuUserPrefDB
{
    [Key]
    [Column("USERCODE")]
    [StringLength(50)]
    public required string UserCode { get; set; }

    /// <summary>
    /// No StringLength is set, so no maximum length is configured for the override JSON.
    /// </summary>
    [Column("OVERRIDEJSON")]
    public string? OverrideJson { get; set; }

    [Column("MODIFIED")]
    public DateTime? Modified { get; set; }
}

// ---- Wire DTOs (camelCase) ----

public class MenuPresetDto
{
    public required string PresetId { get; set; }
    public required string Name { get; set; }

    /// <summary>JSON array of MenuGroup (null for SYSTEM:*).</summary>
    public string? ConfigJson { get; set; } = "";

    public string? CreatedBy { get; set; }
    public DateTime? Modified { get; set; }
}

public class MenuAssignmentDto
{
    public required string TargetType { get; set; }
    public required string TargetId { get; set; }
    public required string PresetId { get; set; }
    public int Priority { get; set; }
    public DateTime? Modified { get; set; }
}

public class MenuUserPrefDto
{
    public required string UserCode { get; set; }
    /// <summary>
    /// The DTO's OverrideJson is non-nullable and defaults to an empty string, while the entity
    /// column allows null.
    /// </summary>
    public string OverrideJson { get; set; } = "";
    public DateTime? Modified { get; set; }
}

public class EffectiveMenuDto
{
    public required string PresetId { get; set; }
    /// <summary>
    /// IsSystem is a separate flag, so callers need not inspect the PresetId prefix.
    /// </summary>
    public bool IsSystem { get; set; }
    /// <summary>JSON array of MenuGroup. Null = use frontend baked default for that SYSTEM:* preset.</summary>
    public string? ConfigJson { get; set; }

    public string? Name { get; set; }
    /// <summary>"user" | "group" | "default" (default = no assignment).</summary>
    public required string Source { get; set; }
}
