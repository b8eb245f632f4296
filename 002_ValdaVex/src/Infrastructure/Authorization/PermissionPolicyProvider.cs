/*
 * Builds an authorization policy on the fly for any name starting with the permission prefix,
 * taking the resources and the required level from the name itself. Default and fallback policies,
 * any other name, and any prefixed name that does not parse are all passed to the standard
 * provider built over the same options.
 */
using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;

namespace ValdaVex.Infrastructure.Authorization;

/// <summary>
/// Délègue à la politique par défaut, sauf pour les stratégies préfixées "Perm:" —
/// elles sont construites à la volée à partir du nom (ressources + niveau).
/// </summary>
internal class PermissionPolicyProvider : IAuthorizationPolicyProvider
{
    private readonly DefaultAuthorizationPolicyProvider fallback;

    public PermissionPolicyProvider(IOptions<AuthorizationOptions> options)
        => fallback = new DefaultAuthorizationPolicyProvider(options);

    public Task<AuthorizationPolicy> GetDefaultPolicyAsync() => fallback.GetDefaultPolicyAsync();

    public Task<AuthorizationPolicy?> GetFallbackPolicyAsync() => fallback.GetFallbackPolicyAsync();

    public Task<AuthorizationPolicy?> GetPolicyAsync(string policyName)
    {
        if (policyName.StartsWith(RequirePermissionAttribute.PolicyPrefix, StringComparison.Ordinal))
        {
            var spec = policyName[RequirePermissionAttribute.PolicyPrefix.Length..];
            // LastIndexOf takes the level after the final colon. For example,
            // "Perm:items|work-orders:2" gives spec "items|work-orders:2", colon at 17, level 2.
            // colon > 0 rejects an empty resource part.
            var colon = spec.LastIndexOf(':');
            if (colon > 0 && int.TryParse(spec[(colon + 1)..], out var level))
            {
                // Empty entries are removed, so "a||b" yields two resources.
                var resources = spec[..colon].Split('|', StringSplitOptions.RemoveEmptyEntries);
                var policy = new AuthorizationPolicyBuilder()
                    .AddRequirements(new PermissionRequirement(resources, (AccessLevel)level))
                    .Build();
                return Task.FromResult<AuthorizationPolicy?>(policy);
            }
        }
        return fallback.GetPolicyAsync(policyName);
    }
}
