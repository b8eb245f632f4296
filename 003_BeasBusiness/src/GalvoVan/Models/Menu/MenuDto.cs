/*
 * Carries menu presets, their assignment to a group or user, a user's own override, and the
 * resolved effective menu. Unlike the table entities, MenuPresetDto.ConfigJson and
 * MenuUserPrefDto.OverrideJson default to an empty string instead of null, while EffectiveMenuDto
 * keeps ConfigJson nullable.
 */
using System;

namespace BeasBusiness.Models.Menu;

// DTO shapes for the menu presets / assignment / per-user override (web-server stored).

public class MenuPresetDto
{
    public required string PresetId { get; set; }
    public required string Name { get; set; }
    public string ConfigJson { get; set; } = "";
    public string? CreatedBy { get; set; }
    public DateTime? Modified { get; set; }
}

public class MenuAssignmentDto
{
    public required string TargetType { get; set; }   // "G" | "U"
    public required string TargetId { get; set; }      // group PROFID or user USERCODE
    public required string PresetId { get; set; }
    public int Priority { get; set; }
    public DateTime? Modified { get; set; }
}

public class MenuUserPrefDto
{
    public required string UserCode { get; set; }
    public string OverrideJson { get; set; } = "";
    public DateTime? Modified { get; set; }
}

public class EffectiveMenuDto
{
    /// <summary>
    /// PresetId and Source must be set at construction; IsSystem defaults to false.
    /// </summary>
    public required string PresetId { get; set; }
    public bool IsSystem { get; set; }
    public string? ConfigJson { get; set; }
    public string? Name { get; set; }
    /// <summary>"User" | "Group" | "System".</summary>
    public required string Source { get; set; }
}
