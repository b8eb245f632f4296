/*
 * Decides which menu preset applies to a user by trying sources in a fixed order and stopping at
 * the first hit. The order is a direct user assignment, then an assignment for one of the user's
 * SAP groups, then a default assignment, and finally the built-in preset "all". Each hit goes
 * through BuildAsync, which turns a preset id into an EffectiveMenuDto and records which source
 * produced it. All queries are read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.Menu;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Menu
{
    /// <summary>
    /// Resolves the effective menu preset for a user with cascading assignments:
    /// direct user (priority 1) -> group (priority 2, highest Priority wins, then lowest TargetId) -> default (priority 3) -> fallback ("all").
    /// </summary>
    public class MenuResolutionService : IMenuResolutionService
    {
        private const string FallbackPresetId = "all";
        private readonly BeasDbContext beasContext;
        public MenuResolutionService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<EffectiveMenuDto> ResolveForUserAsync(string userCode)
        {
            // Trimming the code means " manager " and "manager" resolve the same way; a null
            // userCode throws here.
            string normalizedUserCode = userCode.Trim();

            // 1. Direct user assignment.
            MenuAssignmentDB? userAssignment = await beasContext.MenuAssignments
                .AsNoTracking()
                .FirstOrDefaultAsync(a => a.TargetType == "U" && a.TargetId == normalizedUserCode);

            if (userAssignment != null)
            {
                return await BuildAsync(userAssignment.PresetId, "user");
            }

            // 2. Group assignment (highest Priority wins, then lowest TargetId).
            short? userId = await beasContext.SapUsers
                .AsNoTracking()
                .Where(u => u.UserCode == normalizedUserCode)
                .Select(u => (short?)u.UserId)
                .FirstOrDefaultAsync();

            if (userId.HasValue)
            {
                List<short> groupIds = await beasContext.SapUserGroupMemberships
                    .AsNoTracking()
                    .Where(m => m.UserId == userId.Value)
                    .Select(m => m.GroupId)
                    .ToListAsync();

                if (groupIds.Count > 0)
                {
                    // Group ids are turned into strings because TargetId is compared as text; for
                    // example, group 12 becomes "12".
                    HashSet<string> groupKeys = groupIds.Select(g => g.ToString()).ToHashSet();

                    // All group assignments are fetched and then filtered in memory so that
                    // TargetId can be trimmed before matching. Ties on Priority go to the smaller
                    // TargetId by string order: for groups 3 and 12 with equal Priority, "12"
                    // sorts before "3" and wins.
                    MenuAssignmentDB? groupAssignment = (await beasContext.MenuAssignments
                            .AsNoTracking()
                            .Where(a => a.TargetType == "G")
                            .ToListAsync())
                        .Where(a => groupKeys.Contains(a.TargetId.Trim()))
                        .OrderByDescending(a => a.Priority)
                        .ThenBy(a => a.TargetId)
                        .FirstOrDefault();

                    if (groupAssignment != null)
                    {
                        return await BuildAsync(groupAssignment.PresetId, "group");
                    }
                }
            }

            // 3. Default assignment.
            MenuAssignmentDB? defaultAssignment = await beasContext.MenuAssignments
                .AsNoTracking()
                .FirstOrDefaultAsync(a => a.TargetType == "D");

            if (defaultAssignment != null)
            {
                return await BuildAsync(defaultAssignment.PresetId, "default");
            }

            // 4. Built-in fallback.
            return new EffectiveMenuDto
            {
                PresetId = FallbackPresetId,
                IsSystem = true,
                Source = "fallback",
            };
        }

        /// <summary>
        /// A preset id found in MenuPresets yields a stored preset with its name and configuration
        /// JSON. Any other id is returned as a system preset carrying only the id, so an unknown id
        /// still produces a result.
        /// </summary>
        private async Task<EffectiveMenuDto> BuildAsync(string presetId, string source)
        {
            string normalized = presetId.Trim();

            MenuPresetDB? preset = await beasContext.MenuPresets
                .AsNoTracking()
                .FirstOrDefaultAsync(p => p.PresetId == normalized);

            if (preset != null)
            {
                return new EffectiveMenuDto
                {
                    PresetId = preset.PresetId.Trim(),
                    IsSystem = false,
                    ConfigJson = preset.ConfigJson,
                    Name = preset.Name,
                    Source = source,
                };
            }

            // System preset (not in DB) -> flags driven by presetId in the frontend.
            return new EffectiveMenuDto
            {
                PresetId = normalized,
                IsSystem = true,
                Source = source,
            };
        }
    }
}
