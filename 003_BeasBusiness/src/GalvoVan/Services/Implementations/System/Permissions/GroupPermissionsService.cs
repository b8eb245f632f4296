/*
 * Keeps the GroupPermissions table in step with edits to single group permissions and with
 * whole-set copies from one group to others. Every write path first calls EnsureNotOwnGroupAsync,
 * which reads the caller's user code from the audit context and throws a 403 BusinessRuleException
 * when a non-superuser belongs to any affected group. Only then are rows loaded, changed and saved
 * in a single SaveChangesAsync call. Reads go through AsNoTracking queries mapped to DTOs, while
 * writes load tracked rows so their changes persist on save.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Permission;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.System.Permissions;
using LinqKit;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.Permissions;

/// <summary>
/// Manages the per-group permission assignments (GroupPermission rows).
/// </summary>
public class GroupPermissionsService : IGroupPermissionsRepository
{
    private readonly BeasDbContext beasContext;
    private readonly IAuditContext auditContext;

    public GroupPermissionsService(BeasDbContext beasContext, IAuditContext auditContext)
    {
        this.beasContext = beasContext;
        this.auditContext = auditContext;
    }

    /// <summary>
    /// Returns an untranslated, untracked query, so callers can add filters and paging before it
    /// runs against the database.
    /// </summary>
    public IQueryable<GroupPermissionDto> Get()
    {
        return beasContext.GroupPermissions.AsNoTracking().Select(GroupPermissionMapper.FromDbToDto);
    }

    public async Task<GroupPermissionDto?> GetByKeyAsync(short groupId, string permissionCode, CancellationToken ct = default)
    {
        var row = await beasContext.GroupPermissions.AsNoTracking()
            .FirstOrDefaultAsync(g => g.GroupId == groupId && g.PermissionCode == permissionCode, ct);
        return row is null ? null : GroupPermissionMapper.FromDbToDto.Invoke(row);
    }

    /// <summary>
    /// Inserts the row when no (GroupId, PermissionCode) pair exists, or else overwrites its Level;
    /// it returns the DTO of the saved row.
    /// </summary>
    public async Task<GroupPermissionDto> UpsertAsync(GroupPermissionDto dto, CancellationToken ct = default)
    {
        // Bypass-prevention: a user must not change their own groups' permissions.
        await EnsureNotOwnGroupAsync([dto.GroupId], ct);

        // A null Level defaults to "R", and " F " trims to "F"; the check is case-sensitive, so
        // "f" or "N" throws.
        var level = (dto.Level ?? "R").Trim();
        if (level != "R" && level != "F")
        {
            // "No access" is represented by the ABSENCE of a row, not a 'N' value.
            throw new InvalidOperationException($"GroupPermission.Level must be 'R' or 'F' (was '{level}'). Use DELETE to remove.");
        }

        // The permission code must exist in Permissions; otherwise a field validation error names
        // PermissionCode.
        var permissionExists = await beasContext.Permissions.AsNoTracking()
            .AnyAsync(p => p.Code == dto.PermissionCode, ct);
        if (!permissionExists)
        {
            throw FieldValidationException.ReferenceNotFound(nameof(GroupPermissionDB.PermissionCode), "PERMISSION", dto.PermissionCode);
        }

        var existing = await beasContext.GroupPermissions
            .FirstOrDefaultAsync(g => g.GroupId == dto.GroupId && g.PermissionCode == dto.PermissionCode, ct);

        if (existing is null)
        {
            var row = GroupPermissionMapper.FromDtoToDb(dto);
            // Overwrites whatever Level the mapper copied with the trimmed, validated value.
            row.Level = level;
            beasContext.GroupPermissions.Add(row);
            await beasContext.SaveChangesAsync(ct);
            return GroupPermissionMapper.FromDbToDto.Invoke(row);
        }
        else
        {
            existing.Level = level;
            await beasContext.SaveChangesAsync(ct);
            return GroupPermissionMapper.FromDbToDto.Invoke(existing);
        }
    }

    /// <summary>
    /// Replaces the permission set of each target group with a copy of the source group's set
    /// (by permission code), inserting, updating and removing rows as needed. Target groups the
    /// caller's account belongs to are refused, preventing a self-lockout bypass.
    /// </summary>
    public async Task<PermissionCopyResultDto> CopyAsync(short sourceGroupId, IReadOnlyList<short> targetGroupIds, CancellationToken ct = default)
    {
        // The source is dropped from its own targets and duplicates are removed; for source 5 and
        // targets [5, 7, 7], only [7] remains.
        var targets = targetGroupIds.Where(id => id != sourceGroupId).Distinct().ToList();
        var result = new PermissionCopyResultDto { TargetCount = targets.Count };
        if (targets.Count == 0)
        {
            return result;
        }

        // Only targets are checked, so a caller may copy from a group they belong to.
        await EnsureNotOwnGroupAsync(targets, ct);

        var source = await beasContext.GroupPermissions.AsNoTracking()
            .Where(g => g.GroupId == sourceGroupId)
            .ToListAsync(ct);
        // Loaded tracked, so Level edits and removals on these rows are saved below.
        var targetRows = await beasContext.GroupPermissions
            .Where(g => targets.Contains(g.GroupId))
            .ToListAsync(ct);

        foreach (var target in targets)
        {
            // Assumes at most one row per permission code in a group, since ToDictionary throws on
            // a duplicate key.
            var existing = targetRows.Where(row => row.GroupId == target).ToDictionary(row => row.PermissionCode);

            foreach (var srcRow in source)
            {
                // Removing matched codes leaves only target-only codes in the dictionary. If the
                // source has A and B and the target has B and C, then B is updated, A is added, C
                // is removed, CopiedCount is 2 and RemovedCount is 1.
                if (existing.Remove(srcRow.PermissionCode, out var dbRow))
                {
                    dbRow.Level = srcRow.Level;
                }
                else
                {
                    beasContext.GroupPermissions.Add(new GroupPermissionDB
                    {
                        GroupId = target,
                        PermissionCode = srcRow.PermissionCode,
                        Level = srcRow.Level,
                    });
                }
                // Counted once per source row per target, so 3 source rows and 2 targets give 6.
                result.CopiedCount++;
            }

            // Whatever remains in the target but not in the source is removed.
            beasContext.GroupPermissions.RemoveRange(existing.Values);
            result.RemovedCount += existing.Count;
        }

        // All targets are saved in one call, so a failure leaves every target unchanged.
        await beasContext.SaveChangesAsync(ct);
        return result;
    }

    /// <summary>
    /// Returns false when the row is absent, after the own-group check has still run.
    /// </summary>
    public async Task<bool> DeleteAsync(short groupId, string permissionCode, CancellationToken ct = default)
    {
        await EnsureNotOwnGroupAsync([groupId], ct);

        var existing = await beasContext.GroupPermissions
            .FirstOrDefaultAsync(g => g.GroupId == groupId && g.PermissionCode == permissionCode, ct);
        if (existing is null)
        {
            return false;
        }

        beasContext.GroupPermissions.Remove(existing);
        await beasContext.SaveChangesAsync(ct);
        return true;
    }

    /// <summary>
    /// Refuses the operation when the calling account belongs to any of the affected groups
    /// (unless the account is a Superuser, who cannot be locked out of administration anyway).
    /// </summary>
    private async Task EnsureNotOwnGroupAsync(IReadOnlyCollection<short> targetGroupIds, CancellationToken ct)
    {
        // With no user code the check is skipped, so the operation is allowed.
        var currentCode = auditContext.GetUserCode();
        if (string.IsNullOrEmpty(currentCode))
        {
            return;
        }

        var currentUser = await beasContext.SapUsers.AsNoTracking()
            .FirstOrDefaultAsync(u => u.UserCode == currentCode, ct);
        // A user code with no matching SapUsers row, or a superuser flag of "Y", also skips the
        // check.
        if (currentUser is null || currentUser.Superuser == "Y")
        {
            return;
        }

        // Casting to short? makes the no-match result null rather than 0, so a real group id 0 is
        // still detected; only the first matching group is reported.
        var ownGroup = await beasContext.SapUserGroupMemberships.AsNoTracking()
            .Where(m => m.UserId == currentUser.UserId && targetGroupIds.Contains(m.GroupId))
            .Select(m => (short?)m.GroupId)
            .FirstOrDefaultAsync(ct);

        if (ownGroup is not null)
        {
            throw new BusinessRuleException(
                "PERMISSION_OWN_GROUP_EDIT",
                "SYSTEM.MESSAGES.ERRORS.PERMISSION_OWN_GROUP_EDIT",
                $"A user cannot modify the permissions of group {ownGroup}, which they belong to.")
            {
                Status = StatusCodes.Status403Forbidden,
                Params = new Dictionary<string, object?> { ["groupId"] = ownGroup.Value },
            };
        }
    }
}
