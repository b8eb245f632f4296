/*
 * Maps three kinds of menu rows (presets, assignments and per-user preferences) to DTOs. Each
 * mapping trims its identifier columns, and a null JSON column becomes an empty string, so the
 * resulting DTO's JSON text is never null.
 */
using BeasBusiness.Models.Menu;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Menu;

// Expression projections powering EF Core's IQueryable.Select translation.
internal static class MenuMappers
{
    /// <summary>
    /// Only PresetId is trimmed; Name and CreatedBy keep whatever padding the column holds.
    /// </summary>
    public static readonly Expression<Func<MenuPresetDB, MenuPresetDto>> PresetFromDbToDto = db => new()
    {
        PresetId = db.PresetId.Trim(),
        Name = db.Name,
        ConfigJson = db.ConfigJson ?? "",
        CreatedBy = db.CreatedBy,
        Modified = db.Modified,
    };

    /// <summary>
    /// TargetId and PresetId are both trimmed, so a padded key arrives as its bare value;
    /// TargetType and Priority pass through unchanged.
    /// </summary>
    public static readonly Expression<Func<MenuAssignmentDB, MenuAssignmentDto>> AssignmentFromDbToDto = db => new()
    {
        TargetType = db.TargetType,
        TargetId = db.TargetId.Trim(),
        PresetId = db.PresetId.Trim(),
        Priority = db.Priority,
        Modified = db.Modified,
    };

    public static readonly Expression<Func<MenuUserPrefDB, MenuUserPrefDto>> UserPrefFromDbToDto = db => new()
    {
        UserCode = db.UserCode.Trim(),
        OverrideJson = db.OverrideJson ?? "",
        Modified = db.Modified,
    };
}
