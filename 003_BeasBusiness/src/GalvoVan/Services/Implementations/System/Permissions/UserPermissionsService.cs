/*
 * Manages per-user permission overrides, each a row of user, permission code and level 'N', 'R' or
 * 'F'. It provides a read projection, single-key lookup, upsert, delete, and a bulk copy that
 * makes several target users' overrides mirror one source user. Every method that writes first
 * calls EnsureNotSelfEditAsync, which uses the audited current user to stop a non-superuser from
 * changing their own overrides. Each write method commits its changes with one SaveChangesAsync at
 * the end.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Permission;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.System.Permissions;
using BeasBusiness.Models.SapUser;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.Permissions
{
    /// <summary>
    /// Per-user permission overrides layered over group grants.
    /// </summary>
    public class UserPermissionsService(BeasDbContext beasContext, IAuditContext auditContext) : IUserPermissionsRepository
    {
        /// <summary>
        /// Untracked projection through the same mapper expression that the single-row methods
        /// apply to materialised rows.
        /// </summary>
        public IQueryable<UserPermissionDto> Get()
            => beasContext.UserPermissions.AsNoTracking().Select(UserPermissionMapper.FromDbToDto);

        public async Task<UserPermissionDto?> GetByKeyAsync(short userId, string permissionCode, CancellationToken ct = default)
        {
            UserPermissionDB? row = await beasContext.UserPermissions.AsNoTracking()
                .FirstOrDefaultAsync(u => u.UserId == userId && u.PermissionCode == permissionCode, ct);
            return row is null ? null : UserPermissionMapper.FromDbToDto.CompileCached().Invoke(row);
        }

        public async Task<UserPermissionDto> UpsertAsync(UserPermissionDto dto, CancellationToken ct = default)
        {
            await EnsureNotSelfEditAsync(dto.UserId, ct);
            // A null level defaults to "R". The value is trimmed before checking, so " F " is
            // accepted as "F", while a blank value fails.
            string level = (dto.Level ?? "R").Trim();
            if (level != "N" && level != "R" && level != "F")
            {
                throw new InvalidOperationException($"UserPermission.Level must be 'N', 'R' or 'F' (was '{level}').");
            }

            // The permission must exist in the catalog, so an override cannot reference a code
            // that was deleted or never created.
            bool permissionExists = await beasContext.Permissions.AsNoTracking()
                .AnyAsync(p => p.Code == dto.PermissionCode, ct);
            if (!permissionExists)
                throw FieldValidationException.ReferenceNotFound(nameof(dto.PermissionCode),
                    "PERMISSION", dto.PermissionCode);

            UserPermissionDB? existing = await beasContext.UserPermissions
                .FirstOrDefaultAsync(u => u.UserId == dto.UserId && u.PermissionCode == dto.PermissionCode, ct);

            if (existing is null)
            {
                UserPermissionDB row = UserPermissionMapper.FromDtoToDb(dto);
                // The validated, trimmed level replaces whatever the mapper copied from the DTO.
                row.Level = level;
                beasContext.UserPermissions.Add(row);
                await beasContext.SaveChangesAsync(ct);
                return UserPermissionMapper.FromDbToDto.CompileCached().Invoke(row);
            }

            existing.Level = level;
            await beasContext.SaveChangesAsync(ct);
            return UserPermissionMapper.FromDbToDto.CompileCached().Invoke(existing);
        }

        /// <summary>
        /// Replaces the target users' effective grant set with the source
        /// user's: upsert what the source has, remove what it doesn't (per
        /// target).
        /// </summary>
        public async Task<PermissionCopyResultDto> CopyAsync(short sourceUserId, IReadOnlyList<short> targetUserIds, CancellationToken ct = default)
        {
            // The source and any duplicates are dropped from the targets. For example, with source
            // 5 and targets [5, 7, 7, 9], only 7 and 9 remain, so TargetCount is 2.
            List<short> targets = targetUserIds.Where(id => id != sourceUserId).Distinct().ToList();
            PermissionCopyResultDto result = new() { TargetCount = targets.Count };
            if (targets.Count == 0)
            {
                return result;
            }

            // Every target is checked before anything is changed, so one forbidden target aborts
            // the whole copy. The source is only read, so it is not checked.
            foreach (short targetId in targets)
            {
                await EnsureNotSelfEditAsync(targetId, ct);
            }

            List<UserPermissionDB> source = await beasContext.UserPermissions.AsNoTracking()
                .Where(u => u.UserId == sourceUserId).ToListAsync(ct);

            // Target rows are loaded tracked so that level changes and removals are persisted.
            // Source rows are read-only and loaded untracked.
            List<UserPermissionDB> existing = await beasContext.UserPermissions
                .Where(u => targets.Contains(u.UserId)).ToListAsync(ct);

            foreach (short target in targets)
            {
                Dictionary<string, UserPermissionDB> rows = existing
                    .Where(row => row.UserId == target)
                    .ToDictionary(row => row.PermissionCode);

                foreach (UserPermissionDB grant in source)
                {
                    // Removing matched grants from the dictionary leaves only the target's extra
                    // grants behind. With an empty source, every override of the target is
                    // removed.
                    if (rows.Remove(grant.PermissionCode, out UserPermissionDB? row))
                    {
                        row.Level = grant.Level;
                    }
                    else
                    {
                        beasContext.UserPermissions.Add(new UserPermissionDB
                        {
                            UserId = target, PermissionCode = grant.PermissionCode, Level = grant.Level
                        });
                    }
                    // The count is per target per source grant. Three source grants copied to two
                    // targets gives 6, whether each grant was updated or inserted.
                    result.CopiedCount++;
                }

                // Whatever survived the replace is a grant the source doesn't have → remove.
                beasContext.UserPermissions.RemoveRange(rows.Values);
                result.RemovedCount += rows.Count;
            }

            // All targets are committed in one save, so the copy applies fully or not at all.
            await beasContext.SaveChangesAsync(ct);
            return result;
        }

        public async Task<bool> DeleteAsync(short userId, string permissionCode, CancellationToken ct = default)
        {
            // The self-edit check runs before the lookup, so a forbidden self-delete throws even
            // if no such override exists.
            await EnsureNotSelfEditAsync(userId, ct);
            UserPermissionDB? row = await beasContext.UserPermissions
                .FirstOrDefaultAsync(u => u.UserId == userId && u.PermissionCode == permissionCode, ct);
            if (row is null) return false;

            beasContext.UserPermissions.Remove(row);
            await beasContext.SaveChangesAsync(ct);
            return true;
        }

        /// <summary>
        /// Blocks a user (other than a superuser) from overriding their own permissions.
        /// </summary>
        private async Task EnsureNotSelfEditAsync(short targetUserId, CancellationToken ct)
        {
            string? currentCode = auditContext.GetUserCode();
            // Without a current user code, or when the code matches no SAP user, no restriction
            // applies. Access is left to the other permission checks.
            if (string.IsNullOrEmpty(currentCode)) return;

            SapUserDB? current = await beasContext.SapUsers.AsNoTracking()
                .FirstOrDefaultAsync(u => u.UserCode == currentCode, ct);

            if (current is null) return;                    // unknown → defer to permission checks
            if (current.Superuser == "Y") return;          // superusers may edit themselves

            // Only an edit of one's own user ID is blocked. The exception carries status 403 and a
            // message key for the caller.
            if (current.UserId == targetUserId)
            {
                throw new BusinessRuleException("PERMISSION_SELF_EDIT",
                    "SYSTEM.MESSAGES.ERRORS.PERMISSION_SELF_EDIT",
                    "A user cannot modify their own permission overrides.")
                { Status = 403 };
            }
        }
    }
}
