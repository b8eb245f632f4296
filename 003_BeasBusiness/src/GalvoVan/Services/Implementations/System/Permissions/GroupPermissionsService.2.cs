/*
 * Stores which permission codes each group holds and at what level, reading and writing through
 * one BeasDbContext. Reads are untracked and projected to GroupPermissionDto. Writes load tracked
 * rows, change them, and commit with a single SaveChangesAsync per call. UpsertAsync checks the
 * level and the permission catalog before it inserts or updates. CopyAsync makes each target group
 * match the source group's rows exactly. DeleteAsync removes one row by its group and code.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Permission;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.System.Permissions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.Permissions
{
    /// <summary>
    /// EF Core implementation of <see cref="IGroupPermissionsRepository"/>.
    /// </summary>
    /// <remarks>
    /// All writes go through the request-scoped <see cref="BeasDbContext"/> so
    /// <c>SaveChangesAsync</c> is the only commit point per call.
    /// </remarks>
    public class GroupPermissionsService : IGroupPermissionsRepository
    {
        private readonly BeasDbContext beasContext;

        public GroupPermissionsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// FromDbToDto is used inside Select on an untracked query, so the caller gets a composable
        /// query that runs only when enumerated.
        /// </summary>
        public IQueryable<GroupPermissionDto> Get()
        {
            return beasContext.GroupPermissions
                              .AsNoTracking()
                              .Select(GroupPermissionMapper.FromDbToDto);
        }

        public async Task<GroupPermissionDto?> GetByKeyAsync(
            short groupId, string permissionCode, CancellationToken ct = default)
        {
            GroupPermissionDB? row = await beasContext.GroupPermissions
                                                      .AsNoTracking()
                                                      .FirstOrDefaultAsync(
                                                          g => g.GroupId == groupId
                                                               && g.PermissionCode == permissionCode, ct);
            // FromDbToDto is an expression, so it is compiled here on every call to map the single
            // row already in memory.
            return row == null ? null : GroupPermissionMapper.FromDbToDto.Compile().Invoke(row);
        }

        public async Task<GroupPermissionDto> UpsertAsync(
            GroupPermissionDto dto, CancellationToken ct = default)
        {
            // A null level defaults to "R" and surrounding spaces are trimmed, so " F " becomes
            // "F". The comparison is case-sensitive, so "f" is rejected.
            string level = (dto.Level ?? "R").Trim();
            if (level != "R" && level != "F")
            {
                throw new InvalidOperationException(
                    "GroupPermission.Level must be 'R' or 'F' " +
                    $"(was '{level}'). Use DELETE to remove.");
            }

            // The catalog is checked before any assignment is touched, so an unknown code throws
            // and nothing is added or saved.
            bool catalogExists = await beasContext.Permissions
                                                  .AsNoTracking()
                                                  .AnyAsync(p => p.Code == dto.PermissionCode, ct);
            if (!catalogExists)
            {
                throw new InvalidOperationException(
                    $"Permission code '{dto.PermissionCode}' does not exist in the catalog.");
            }

            // This lookup is tracked, unlike the reads above, so assigning Level on the found row
            // is what SaveChangesAsync persists.
            GroupPermissionDB? existing = await beasContext.GroupPermissions
                                                           .FirstOrDefaultAsync(
                                                               g => g.GroupId == dto.GroupId
                                                                    && g.PermissionCode == dto.PermissionCode, ct);

            if (existing == null)
            {
                GroupPermissionDB row = GroupPermissionMapper.FromDtoToDb(dto);
                // Overwrites whatever level the mapper copied with the defaulted, trimmed value
                // that passed validation.
                row.Level = level;
                beasContext.GroupPermissions.Add(row);
                await beasContext.SaveChangesAsync(ct);
                return GroupPermissionMapper.FromDbToDto.Compile().Invoke(row);
            }

            existing.Level = level;
            await beasContext.SaveChangesAsync(ct);
            return GroupPermissionMapper.FromDbToDto.Compile().Invoke(existing);
        }

        public async Task<PermissionCopyResultDto> CopyAsync(
            short sourceGroupId, IReadOnlyList<short> targetGroupIds, CancellationToken ct = default)
        {
            // Drop duplicates and the source id.
            List<short> targets = targetGroupIds.Where(id => id != sourceGroupId)
                                                .Distinct()
                                                .ToList();

            // TargetCount counts the filtered list. For source 1 and targets [1, 2, 2, 3], the
            // list becomes [2, 3] and TargetCount is 2.
            PermissionCopyResultDto result = new()
            {
                TargetCount = targets.Count
            };

            // With no targets left, the method returns before any query or save.
            if (targets.Count == 0)
            {
                return result;
            }

            // Source snapshot — list once so the per-target reconcile loop
            // doesn't re-query.
            List<GroupPermissionDB> source = await beasContext.GroupPermissions
                                                              .AsNoTracking()
                                                              .Where(g => g.GroupId == sourceGroupId)
                                                              .ToListAsync(ct);

            // Existing target rows in one batch.
            List<GroupPermissionDB> existingTargets = await beasContext.GroupPermissions
                                                                       .Where(g => targets.Contains(g.GroupId))
                                                                       .ToListAsync(ct);

            // A per-target dictionary is built from the batch loaded above. ToDictionary throws if
            // one target holds the same PermissionCode twice. If the source has no rows, every
            // existing row of each target ends up removed.
            foreach (short target in targets)
            {
                Dictionary<string, GroupPermissionDB> targetByCode = existingTargets
                    .Where(row => row.GroupId == target)
                    .ToDictionary(row => row.PermissionCode);

                // Upsert source rows; remove codes the target no longer needs.
                foreach (GroupPermissionDB src in source)
                {
                    // Remove both finds the row and takes it out of the dictionary. Matched codes
                    // therefore never reach the RemoveRange below, and only target-only codes stay
                    // behind.
                    if (targetByCode.Remove(src.PermissionCode, out GroupPermissionDB? existingRow))
                    {
                        existingRow.Level = src.Level;
                    }
                    else
                    {
                        beasContext.GroupPermissions.Add(new GroupPermissionDB
                        {
                            GroupId = target,
                            PermissionCode = src.PermissionCode,
                            Level = src.Level
                        });
                    }
                    // This counts every source row per target, whether updated or inserted. Three
                    // source rows copied to two targets give 6.
                    result.CopiedCount++;
                }

                // What's left in `targetByCode` is target-only — drop it.
                beasContext.GroupPermissions.RemoveRange(targetByCode.Values);
                // RemovedCount adds up the leftovers across all targets.
                result.RemovedCount += targetByCode.Count;
            }

            // One save commits the inserts, updates and deletes for every target together.
            await beasContext.SaveChangesAsync(ct);
            return result;
        }

        /// <summary>
        /// Returns false when no row matches the group and code. Returns true after the row is
        /// removed and saved.
        /// </summary>
        public async Task<bool> DeleteAsync(
            short groupId, string permissionCode, CancellationToken ct = default)
        {
            var existing = await beasContext.GroupPermissions
                                            .FirstOrDefaultAsync(
                                                g => g.GroupId == groupId
                                                     && g.PermissionCode == permissionCode, ct);
            if (existing == null)
            {
                return false;
            }

            beasContext.GroupPermissions.Remove(existing);
            await beasContext.SaveChangesAsync(ct);
            return true;
        }
    }
}
