using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;

namespace ValdaVex.Others.Authorization;

/// <summary>
/// Resolves policies on-the-fly in the form <c>Perm:&lt;Name&gt;[|&lt;Name&gt;...]:&lt;Level&gt;</c>,
/// allowing <c>[RequirePermission("X", AccessLevel.Full)]</c> and the "any of" variant
/// <c>[RequirePermissionAny(AccessLevel.Full, "X", "Y")]</c> without having to pre-register every
/// name/level combination. Other policy names are delegated to the framework default.
/// </summary>
public class PermissionPolicyProvider : IAuthorizationPolicyProvider
{
    /// <summary>
    /// Built directly instead of injected so that names outside the permission prefix behave as the
    /// default provider would.
    /// </summary>
    private readonly DefaultAuthorizationPolicyProvider fallback;

    public PermissionPolicyProvider(IOptions<AuthorizationOptions> options)
    {
        fallback = new DefaultAuthorizationPolicyProvider(options);
    }

    public Task<AuthorizationPolicy> GetDefaultPolicyAsync() => fallback.GetDefaultPolicyAsync();

    public Task<AuthorizationPolicy?> GetFallbackPolicyAsync() => fallback.GetFallbackPolicyAsync();

    public Task<AuthorizationPolicy?> GetPolicyAsync(string policyName)
    {
        const string prefix = RequirePermissionAttribute.PolicyPrefix;
        if (policyName.StartsWith(prefix, StringComparison.Ordinal))
        {
            var payload = policyName.Substring(prefix.Length);
            // The last colon splits off the level, so resource names may themselves contain
            // colons: "Perm:A:B:3" gives resource "A:B" and level 3.
            int sep = payload.LastIndexOf(':');
            // A payload without a numeric level suffix, or with nothing before the colon, falls
            // through to the default provider.
            if (sep > 0 && int.TryParse(payload.Substring(sep + 1), out int levelInt))
            {
                // Empty names from doubled or trailing "|" are discarded.
                var resources = payload.Substring(0, sep).Split('|', StringSplitOptions.RemoveEmptyEntries);
                // The integer is cast without a range check, so values outside the defined
                // AccessLevel members pass through as they are.
                var level = (AccessLevel)levelInt;

                var policy = new AuthorizationPolicyBuilder()
                    .AddRequirements(new PermissionRequirement(resources, level))
                    .Build();

                return Task.FromResult<AuthorizationPolicy?>(policy);
            }
        }

        return fallback.GetPolicyAsync(policyName);
    }
}
