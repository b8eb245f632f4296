using BeasBusiness.Data;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Others.Permissions;
using BeasBusiness.Services.Repositories.System.Permissions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.Permissions;

/// <summary>
/// Resolves a user's effective permissions at request time.
///
/// Resolution order (see IPermissionResolutionService):
/// 1. APPLICATION_ADMIN (Usuario.SUPERUSER = 'Y') short-circuits: FULL on every permission
///    except the explicit-grant-only ones, which still need a real assignment.
/// 2. Otherwise, the union of the user's group levels is taken — the highest level (F > R) wins —
///    and then the per-user exceptions are applied on top: a user exception overrides the group
///    level outright (including an explicit 'N' to carve a permission out of a group grant).
///    A permission with access none is absent from the final set.
/// </summary>
public class PermissionResolutionService : IPermissionResolutionService
{
    private readonly BeasDbContext beasContext;
    private readonly IPermissionRegistry permissionRegistry;

    public PermissionResolutionService(BeasDbContext beasContext, IPermissionRegistry permissionRegistry)
    {
        this.beasContext = beasContext;
        this.permissionRegistry = permissionRegistry;
    }

    public async Task<EffectivePermissionsDto> ResolveEffectivePermissionsAsync(string userCode, CancellationToken ct = default)
    {
        // An unknown user code resolves to no permissions rather than an error.
        var user = await beasContext.SapUsers.AsNoTracking()
            .FirstOrDefaultAsync(u => u.UserCode == userCode, ct);

        if (user is null)
        {
            return new EffectivePermissionsDto { IsSuperuser = false, Levels = new Dictionary<string, string>() };
        }

        // Assigned levels are resolved before the superuser branch because explicit-grant-only
        // codes still depend on real assignments.
        var assigned = await ResolveAssignedLevelsAsync(user, ct);

        if (user.Superuser == "Y")
        {
            // Administrators bypass assignment and get FULL on every global permission, but never
            // on explicit-grant-only ones (license entitlements such as USAGE_STATS): even an
            // administrator using the software must hold a real assignment for those.
            var explicitGrantOnly = permissionRegistry.GetAll()
                .Where(p => p.ExplicitGrantOnly)
                .Select(p => p.Code)
                .ToHashSet(StringComparer.Ordinal);

            var allFull = assigned
                .Where(kv => explicitGrantOnly.Contains(kv.Key))
                .ToDictionary(kv => kv.Key, kv => kv.Value.ToCode(), StringComparer.Ordinal);
            return new EffectivePermissionsDto { IsSuperuser = true, Levels = allFull };
        }

        return new EffectivePermissionsDto
        {
            IsSuperuser = false,
            Levels = assigned.ToDictionary(kv => kv.Key, kv => kv.Value.ToCode(), StringComparer.Ordinal),
        };
    }

    /// <summary>
    /// Union of the user's group levels with the user exceptions applied on top.
    /// Codes whose resolved level is none are absent from the result.
    /// </summary>
    private async Task<Dictionary<string, AccessLevel>> ResolveAssignedLevelsAsync(SapUserDB user, CancellationToken ct)
    {
        // A user with no groups skips the group query and relies on personal exceptions alone.
        var userGroupIds = await beasContext.SapUserGroupMemberships.AsNoTracking()
            .Where(m => m.UserId == user.UserId)
            .Select(m => m.GroupId)
            .ToListAsync(ct);

        Dictionary<string, AccessLevel> effective = new(StringComparer.Ordinal);

        if (userGroupIds.Count > 0)
        {
            var groupPerms = await beasContext.GroupPermissions.AsNoTracking()
                .Where(gp => userGroupIds.Contains(gp.GroupId))
                .ToListAsync(ct);

            foreach (var g in groupPerms)
            {
                // The comparison below relies on the AccessLevel ordering, so that F ranks above
                // R.
                var level = AccessLevelExtensions.ParseCode(g.Level);
                if (effective.TryGetValue(g.PermissionCode, out var existing))
                {
                    // The highest level across groups wins. For example, groups granting R and F
                    // on the same code yield F.
                    if (level > existing)
                        effective[g.PermissionCode] = level;
                }
                else
                {
                    effective[g.PermissionCode] = level;
                }
            }
        }

        // Personal exceptions are applied after the group union, so they always override it,
        // whether that raises or lowers the level.
        var userPerms = await beasContext.UserPermissions.AsNoTracking()
            .Where(up => up.UserId == user.UserId)
            .ToListAsync(ct);

        foreach (var up in userPerms)
        {
            var level = AccessLevelExtensions.ParseCode(up.Level);
            // A personal 'N' removes the code even when a group grants F, because no access means
            // the code is absent from the result.
            if (level == AccessLevel.None)
            {
                // An explicit 'N' carves the permission out of any group-granted level.
                effective.Remove(up.PermissionCode);
            }
            else
            {
                // Replaces the group level outright, so a personal R lowers a group F to R.
                effective[up.PermissionCode] = level;
            }
        }

        return effective;
    }
}
