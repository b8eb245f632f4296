/*
 * Turns a company and user that an authentication scheme has already accepted into a claims
 * identity. It checks that the company exists and the user is not locked, then adds permission
 * claims. CreateAsync sets the tenant override first, reuses cached claims when present and
 * otherwise calls ResolveClaimsAsync. On a null result or an exception it clears the override
 * again, so callers receiving an identity inherit that tenant.
 */
using System.Security.Claims;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System.Auth;
using BeasBusiness.Services.Repositories.System.Permissions;
using Microsoft.Extensions.Caching.Memory;

namespace ValdaVex.Mcp.Auth;

/// <summary>
/// Builds the MCP request <see cref="ClaimsIdentity"/> from already-validated credentials: the requested company
/// must be known, the user known and not locked, and the resolved effective permissions are carried as claims.
/// The tenant override for the company is set before resolving and stays set when an identity is returned.
/// Resolved claims are cached for <see cref="ClaimsCacheDuration"/> per authentication method, company and user.
/// </summary>
public class McpIdentityFactory
{
    /// <summary>How long the resolved identity snapshot (claims + effective permissions) is reused.</summary>
    private static readonly TimeSpan ClaimsCacheDuration = TimeSpan.FromMinutes(5);

    private readonly IAuthRepository authRepository;
    private readonly IPermissionResolutionService permissionResolver;
    private readonly TenantProvider tenantProvider;
    private readonly IMemoryCache cache;

    public McpIdentityFactory(IAuthRepository authRepository, IPermissionResolutionService permissionResolver, TenantProvider tenantProvider, IMemoryCache cache)
    {
        this.authRepository = authRepository;
        this.permissionResolver = permissionResolver;
        this.tenantProvider = tenantProvider;
        this.cache = cache;
    }

    /// <summary>The cached/resolved principal claims, or <c>null</c> when the company or user is unknown or locked out.</summary>
    public async Task<ClaimsIdentity?> CreateAsync(string companyDB, string userCode, string authMethod, string authenticationType)
    {
        tenantProvider.SetTenantOverride(companyDB);
        var resolved = false;
        try
        {
            // The key includes the authentication method, so the same user signed in two ways gets
            // separate entries. Cached claims are reused without re-checking lock state or
            // permissions until the entry expires.
            var cacheKey = $"mcp-identity:{authMethod}:{companyDB}:{userCode}";
            if (!cache.TryGetValue(cacheKey, out List<Claim>? claims) || claims is null)
            {
                claims = await ResolveClaimsAsync(companyDB, userCode, authMethod);
                // Rejections are not cached, so an unknown company or locked user is looked up
                // again on every call.
                if (claims is null)
                    return null;
                cache.Set(cacheKey, claims, ClaimsCacheDuration);
            }
            resolved = true;
            return new ClaimsIdentity(claims, authenticationType);
        }
        finally
        {
            // resolved is only set once the identity is ready, so both the null return and an
            // exception from the repositories leave the override cleared.
            if (!resolved)
                tenantProvider.ClearTenantOverride();
        }
    }

    private async Task<List<Claim>?> ResolveClaimsAsync(string companyDB, string userCode, string authMethod)
    {
        if (!await IsKnownCompanyAsync(companyDB))
            return null;

        var user = await authRepository.GetUserInfoAsync(userCode);
        if (user is null || user.IsLocked)
            return null;

        var claims = new List<Claim>
        {
            new("CompanyDB", companyDB),
            new("UserCode", user.UserCode),
            new("UserName", user.UserName),
            new(ClaimTypes.NameIdentifier, companyDB + "/" + user.UserCode),
            new("McpAuthMethod", authMethod),
        };

        var permissions = await permissionResolver.ResolveEffectivePermissionsAsync(user.UserCode);
        // The superuser flag is always present as the literal true or false, and every effective
        // permission becomes a claim Perm:key whose value is its level.
        claims.Add(new Claim("IsSuperuser", permissions.IsSuperuser ? "true" : "false"));
        foreach (var pair in permissions.Levels)
            claims.Add(new Claim("Perm:" + pair.Key, pair.Value));

        return claims;
    }

    private async Task<bool> IsKnownCompanyAsync(string companyDB)
    {
        var companies = await authRepository.GetCompaniesAsync();
        // A failed company lookup counts as unknown. Matching ignores case, and the claims keep
        // the casing the caller passed in.
        return companies.Success && companies.Companies.Any(company =>
            string.Equals(company.Database, companyDB, StringComparison.OrdinalIgnoreCase));
    }
}
