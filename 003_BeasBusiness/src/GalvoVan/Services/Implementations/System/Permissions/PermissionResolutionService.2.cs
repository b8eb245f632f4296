/*
 * Works out the effective permission map for one user code, using untracked reads only. An unknown
 * user gets an empty, non-superuser result. A user whose Superuser flag is "Y" gets IsSuperuser
 * with an empty map. Otherwise, levels from every group the user belongs to are merged, keeping
 * the highest per code. Then the user's own rows replace or remove entries. The merged AccessLevel
 * values are turned back into codes with ToCode in an ordinal-keyed dictionary.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.System.Permissions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.Permissions
{
    /// <summary>
    /// EF Core implementation of <see cref="IPermissionResolutionService"/>
    /// Resolves the effective access level for a SAP user by
    /// collecting group permissions from all memberships and applying user
    /// overrides on top. <c>Superuser = 'Y'</c> short-circuits with
    /// <c>IsSuperuser</c> set.
    /// </summary>
    public class PermissionResolutionService : IPermissionResolutionService
    {
        private readonly BeasDbContext beasContext;

        public PermissionResolutionService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<EffectivePermissionsDto> ResolveEffectivePermissionsAsync(
            string userCode, CancellationToken ct = default)
        {
            // sm00_users is AsNoTracking — we read once and discard.
            var user = await beasContext.SapUsers.AsNoTracking()
                .FirstOrDefaultAsync(u => u.UserCode == userCode, ct);

            if (user == null)
            {
                // Unknown user code: empty result.
                return new EffectivePermissionsDto
                {
                    IsSuperuser = false,
                    Levels = new Dictionary<string, string>()
                };
            }

            // Superuser short-circuit.
            if (user.Superuser == "Y")
            {
                // Levels stays empty here, so this user's access is expressed only through
                // IsSuperuser.
                return new EffectivePermissionsDto
                {
                    IsSuperuser = true,
                    Levels = new Dictionary<string, string>()
                };
            }

            var userGroupIds = await beasContext.SapUserGroupMemberships.AsNoTracking()
                .Where(m => m.UserId == user.UserId)
                .Select(m => m.GroupId)
                .ToListAsync(ct);

            // Ordinal keys treat codes that differ only in case as separate permissions.
            var effective = new Dictionary<string, AccessLevel>(StringComparer.Ordinal);

            // The group permission query is skipped when the user belongs to no group.
            if (userGroupIds.Count > 0)
            {
                var groupRows = await beasContext.GroupPermissions.AsNoTracking()
                    .Where(gp => userGroupIds.Contains(gp.GroupId))
                    .ToListAsync(ct);

                // When two groups grant the same code, the greater parsed AccessLevel is kept,
                // whatever the row order.
                foreach (var g in groupRows)
                {
                    var parsed = g.Level.ParseCode();
                    if (effective.TryGetValue(g.PermissionCode, out var existing))
                    {
                        // Union across multiple groups: max wins.
                        if (parsed > existing)
                        {
                            effective[g.PermissionCode] = parsed;
                        }
                    }
                    else
                    {
                        effective[g.PermissionCode] = parsed;
                    }
                }
            }

            var userOverrides = await beasContext.UserPermissions.AsNoTracking()
                .Where(up => up.UserId == user.UserId)
                .ToListAsync(ct);

            // User rows are applied after all group merging. A user row therefore wins over any
            // group grant for the same code, whether higher or lower.
            foreach (var u in userOverrides)
            {
                var parsed = u.Level.ParseCode();
                // An override that parses to None removes the code entirely, even when a group
                // granted it.
                if (parsed == AccessLevel.None)
                {
                    effective.Remove(u.PermissionCode);
                }
                else
                {
                    effective[u.PermissionCode] = parsed; // unconditional override (can promote or demote).
                }
            }

            // Each AccessLevel is converted back to its string code with ToCode for the returned
            // map.
            return new EffectivePermissionsDto
            {
                IsSuperuser = false,
                Levels = effective.ToDictionary(kv => kv.Key, kv => kv.Value.ToCode(), StringComparer.Ordinal)
            };
        }
    }
}
