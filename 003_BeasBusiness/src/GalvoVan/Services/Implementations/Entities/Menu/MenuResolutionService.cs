/*
 * Works out which menu a user gets by checking four steps in order: an assignment for the user
 * code, then the highest-priority assignment for any of the user's groups, then a default
 * assignment, then a built-in fallback. The preset id from the first matched assignment goes to
 * BuildAsync, which loads that preset if it exists. The Source field records which step matched.
 * All queries are untracked and nothing is written.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.Menu;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Menu {
    public class MenuResolutionService : IMenuResolutionService {
        /// <summary>
        /// Used only when no assignment matches at any step.
        /// </summary>
        private const string FallbackPresetId = "all";

        private readonly BeasDbContext beasContext;

        public MenuResolutionService(BeasDbContext beasContext)
            => this.beasContext = beasContext;

        public async Task<EffectiveMenuDto> ResolveForUserAsync(string userCode) {
            var normalized = userCode.Trim();

            // TargetType is compared with upper-case letters, which matches the upper-casing
            // applied when assignments are saved.
            var userAssignment = await beasContext.MenuAssignments
                                                  .AsNoTracking()
                                                  .FirstOrDefaultAsync(a => a.TargetType == "U"
                                                                          && a.TargetId == normalized);
            if (userAssignment is not null) {
                return await BuildAsync(userAssignment.PresetId, "user");
            }

            // userId is null when no SAP user row has this code, and then the group step is
            // skipped.
            var userId = await beasContext.SapUsers
                                          .AsNoTracking()
                                          .Where(u => u.UserCode == normalized)
                                          .Select(u => u.UserId)
                                          .FirstOrDefaultAsync();

            if (userId is not null) {
                var groupIds = await beasContext.SapUserGroupMemberships
                                                .AsNoTracking()
                                                .Where(m => m.UserId == userId.Value)
                                                .Select(m => m.GroupId)
                                                .ToListAsync();

                if (groupIds.Count > 0) {
                    // Group ids are turned into strings because an assignment's TargetId is text.
                    var groupKeys = groupIds.Select(g => g.ToString()).ToHashSet();

                    // All group assignments are loaded and then filtered in memory, where TargetId
                    // can be trimmed before matching. The highest Priority wins, and a tie goes to
                    // the TargetId that sorts first. For groups 3 and 7, rows G/3 with priority 1
                    // and G/7 with priority 5 give G/7; at equal priority, G/3 would win.
                    var groupAssignment = (await beasContext.MenuAssignments
                                                            .AsNoTracking()
                                                            .Where(a => a.TargetType == "G")
                                                            .ToListAsync())
                                          .Where(a => groupKeys.Contains(a.TargetId.Trim()))
                                          .OrderByDescending(a => a.Priority)
                                          .ThenBy(a => a.TargetId)
                                          .FirstOrDefault();

                    if (groupAssignment is not null) {
                        return await BuildAsync(groupAssignment.PresetId, "group");
                    }
                }
            }

            // The default row is found by type alone; its TargetId is not checked.
            var defaultAssignment = await beasContext.MenuAssignments
                                                     .AsNoTracking()
                                                     .FirstOrDefaultAsync(a => a.TargetType == "D");
            if (defaultAssignment is not null) {
                return await BuildAsync(defaultAssignment.PresetId, "default");
            }

            return new() {
                PresetId = FallbackPresetId,
                IsSystem = true,
                Source = "fallback",
            };
        }

        /// <summary>
        /// A matched preset id with no preset row still gives a result. It is marked IsSystem and
        /// has no ConfigJson or Name, so callers still get the id back when nothing is stored for
        /// it.
        /// </summary>
        private async Task<EffectiveMenuDto> BuildAsync(string presetId, string source) {
            var normalized = presetId.Trim();

            var preset = await beasContext.MenuPresets
                                          .AsNoTracking()
                                          .FirstOrDefaultAsync(p => p.PresetId == normalized);

            if (preset is not null) {
                return new() {
                    PresetId = preset.PresetId.Trim(),
                    IsSystem = false,
                    ConfigJson = preset.ConfigJson,
                    Name = preset.Name,
                    Source = source,
                };
            }

            return new() {
                PresetId = normalized,
                IsSystem = true,
                Source = source,
            };
        }
    }
}
