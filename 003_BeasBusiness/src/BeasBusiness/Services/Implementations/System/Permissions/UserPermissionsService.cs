/*
 * Reads and writes per-user permission overrides, each a row keyed by user id and permission code
 * and holding a level of N, R or F. Reads use no-tracking queries and the shared mapper
 * projection. Writes first pass EnsureNotSelfEditAsync, which looks up the caller's user code from
 * the audit context. Only after that check do they validate input, load tracked rows and save
 * once.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Permission;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Others.Audit;
using BeasBusiness.Services.Repositories.System.Permissions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.Permissions;

/// <summary>
/// Read/write surface over the per-user permission overrides.
///
/// Every write method checks the caller resolved from the audit context:
/// a caller who is not a Superuser cannot edit their own overrides,
/// otherwise an assignable admin would inflate their own access.
/// </summary>
public class UserPermissionsService : IUserPermissionsRepository
{
    private readonly BeasDbContext beasContext;
    private readonly IAuditContext auditContext;

    public UserPermissionsService(BeasDbContext beasContext, IAuditContext auditContext)
    {
        this.beasContext = beasContext;
        this.auditContext = auditContext;
    }

    /// <summary>
    /// Returns a deferred query, so callers can add filters or paging before anything runs against
    /// the database.
    /// </summary>
    public IQueryable<UserPermissionDto> Get()
    {
        return beasContext.UserPermissions
            .AsNoTracking()
            .Select(UserPermissionMapper.FromDbToDto);
    }

    public async Task<UserPermissionDto?> GetByKeyAsync(short userId, string permissionCode, CancellationToken ct = default)
    {
        UserPermissionDB? row = await beasContext.UserPermissions
            .AsNoTracking()
            .FirstOrDefaultAsync(u => u.UserId == userId && u.PermissionCode == permissionCode, ct);

        // This is the same projection Get uses, run in memory on the single loaded row.
        return row == null ? null : UserPermissionMapper.FromDbToDto.Compile()(row);
    }

    public async Task<UserPermissionDto> UpsertAsync(UserPermissionDto dto, CancellationToken ct = default)
    {
        // Non-superusers cannot edit their own overrides — see class summary.
        await EnsureNotSelfEditAsync(dto.UserId, ct);

        // Validate the level tri-state before any DB work.
        string level = (dto.Level ?? "R").Trim();
        // The level is trimmed before this check, so " f " is rejected but " F " becomes "F". A
        // null level becomes "R".
        if (level != "N" && level != "R" && level != "F")
        {
            throw new InvalidOperationException(
                $"UserPermission.Level must be 'N', 'R' or 'F' (was '{level}').");
        }

        // Refuse to write an override that points at a permission code that doesn't exist.
        bool codeExists = await beasContext.Permissions
            .AsNoTracking()
            .AnyAsync(p => p.Code == dto.PermissionCode, ct);
        if (!codeExists)
        {
            throw new InvalidOperationException(
                $"Permission code '{dto.PermissionCode}' does not exist in the catalog.");
        }

        // This is loaded with tracking, so changing Level below is enough for SaveChangesAsync to
        // write an update.
        UserPermissionDB? existing = await beasContext.UserPermissions
            .FirstOrDefaultAsync(u => u.UserId == dto.UserId && u.PermissionCode == dto.PermissionCode, ct);

        if (existing == null)
        {
            UserPermissionDB row = UserPermissionMapper.FromDtoToDb(dto);
            // The checked, trimmed level replaces whatever the mapper copied from the DTO.
            row.Level = level;
            beasContext.UserPermissions.Add(row);
            await beasContext.SaveChangesAsync(ct);
            return UserPermissionMapper.FromDbToDto.Compile()(row);
        }

        // An existing row only has its level changed. The rest of the DTO is ignored.
        existing.Level = level;
        await beasContext.SaveChangesAsync(ct);

        return UserPermissionMapper.FromDbToDto.Compile()(existing);
    }

    public async Task<PermissionCopyResultDto> CopyAsync(short sourceUserId, IReadOnlyList<short> targetUserIds, CancellationToken ct = default)
    {
        // The source is dropped from the targets and duplicates are removed. For source 5 and
        // targets [5, 7, 7], only 7 remains.
        List<short> targets = targetUserIds.Where(id => id != sourceUserId).Distinct().ToList();
        PermissionCopyResultDto result = new() { TargetCount = targets.Count };

        // When no targets remain, the result has zero counts and no permission check runs.
        if (targets.Count == 0)
        {
            return result;
        }

        // Authorize per target before touching the database.
        foreach (short target in targets)
        {
            // Every target is checked before any row changes. One refused target stops the whole
            // copy with nothing written.
            await EnsureNotSelfEditAsync(target, ct);
        }

        List<UserPermissionDB> source = await beasContext.UserPermissions
            .AsNoTracking()
            .Where(u => u.UserId == sourceUserId)
            .ToListAsync(ct);

        // Load all target rows in a single query.
        List<UserPermissionDB> targetRows = await beasContext.UserPermissions
            .Where(u => targets.Contains(u.UserId))
            .ToListAsync(ct);

        // Each target ends up with the same codes and levels as the source. For 3 source rows and
        // 2 targets, CopiedCount becomes 6.
        foreach (short target in targets)
        {
            Dictionary<string, UserPermissionDB> targetByCode = targetRows
                .Where(row => row.UserId == target)
                .ToDictionary(row => row.PermissionCode);

            foreach (UserPermissionDB row in source)
            {
                // Matching codes are taken out of the dictionary. What is left are the target's
                // codes that the source lacks.
                if (targetByCode.Remove(row.PermissionCode, out UserPermissionDB? tracked))
                {
                    tracked.Level = row.Level;
                }
                else
                {
                    beasContext.UserPermissions.Add(new UserPermissionDB
                    {
                        UserId = target,
                        PermissionCode = row.PermissionCode,
                        Level = row.Level
                    });
                }

                result.CopiedCount++;
            }

            // Those leftover codes are deleted, so the target keeps no override the source does
            // not have.
            beasContext.UserPermissions.RemoveRange(targetByCode.Values);

            result.RemovedCount += targetByCode.Count;
        }

        // One save covers every target, so all changes are written together.
        await beasContext.SaveChangesAsync(ct);
        return result;
    }

    public async Task<bool> DeleteAsync(short userId, string permissionCode, CancellationToken ct = default)
    {
        // The check runs before the lookup, so a refused self-delete throws even when no such row
        // exists.
        await EnsureNotSelfEditAsync(userId, ct);

        UserPermissionDB? row = await beasContext.UserPermissions
            .FirstOrDefaultAsync(u => u.UserId == userId && u.PermissionCode == permissionCode, ct);
        // A missing row returns false without touching the database again.
        if (row == null)
        {
            return false;
        }

        beasContext.UserPermissions.Remove(row);
        await beasContext.SaveChangesAsync(ct);

        return true;
    }

    /// <summary>
    /// Refuses the write when the caller is targeting their own UserId and
    /// is not flagged as Superuser.
    /// </summary>
    private async Task EnsureNotSelfEditAsync(short targetUserId, CancellationToken ct)
    {
        string? currentCode = auditContext.GetUserCode();
        // With no caller code, or no matching user, the method returns without throwing.
        if (string.IsNullOrEmpty(currentCode))
        {
            return;
        }

        SapUserDB? caller = await beasContext.SapUsers
            .AsNoTracking()
            .FirstOrDefaultAsync(u => u.UserCode == currentCode, ct);

        if (caller == null)
        {
            return;
        }

        // A Superuser value of exactly "Y" allows every target, including the caller's own id.
        if (caller.Superuser == "Y")
        {
            return;
        }

        if (caller.UserId == targetUserId)
        {
            throw new UnauthorizedAccessException("A user cannot modify their own permission overrides.");
        }
    }
}
