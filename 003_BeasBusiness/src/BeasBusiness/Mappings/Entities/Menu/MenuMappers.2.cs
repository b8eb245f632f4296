/*
 * Three expression-tree projections turn menu preset, assignment and user-preference rows into
 * DTOs, trimming the string keys and replacing null JSON columns with empty strings.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.Menu;

namespace BeasBusiness.Mappings.Entities.Menu
{
    internal static class MenuMappers
    {
        /// <summary>
        /// Only PresetId is trimmed; Name passes through untouched, and a null ConfigJson becomes
        /// "".
        /// </summary>
        public static readonly Expression<Func<MenuPresetDB, MenuPresetDto>> PresetFromDbToDto =
            db => new MenuPresetDto
            {
                PresetId = db.PresetId.Trim(),
                Name = db.Name,
                ConfigJson = db.ConfigJson ?? "",
                CreatedBy = db.CreatedBy,
                Modified = db.Modified
            };

        /// <summary>
        /// TargetId and PresetId are trimmed like the preset key, so padded stored values still
        /// match a mapped preset's PresetId.
        /// </summary>
        public static readonly Expression<Func<MenuAssignmentDB, MenuAssignmentDto>> AssignmentFromDbToDto =
            db => new MenuAssignmentDto
            {
                TargetType = db.TargetType,
                TargetId = db.TargetId.Trim(),
                PresetId = db.PresetId.Trim(),
                Priority = db.Priority,
                Modified = db.Modified
            };

        public static readonly Expression<Func<MenuUserPrefDB, MenuUserPrefDto>> UserPrefFromDbToDto =
            db => new MenuUserPrefDto
            {
                UserCode = db.UserCode.Trim(),
                OverrideJson = db.OverrideJson ?? "",
                Modified = db.Modified
            };
    }
}
