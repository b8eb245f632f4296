using System.Runtime.CompilerServices;
using System.Security.Claims;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System.Auth;
using BeasBusiness.Services.Repositories.System.Permissions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;

namespace ValdaVex.Infrastructure.Authentication;

/// <summary>
/// Rejects a cookie sign-in once its session is no longer active, and keeps the permission claims of
/// that sign-in current with the database.
/// </summary>
public sealed class SessionRevocationCheck
{
    // How long one cached session keeps the status it was read under. Killing a session can wait up
    // to this long; an admin rewriting rights waits this long before the responsibilities of that
    // session notice.
    internal static readonly TimeSpan ActiveSessionCacheTime = TimeSpan.FromSeconds(30);

    private readonly IMemoryCache cache;
    private readonly IServiceScopeFactory scopeFactory;
    private readonly ILogger<SessionRevocationCheck> logger;

    public SessionRevocationCheck(
        IMemoryCache cache,
        IServiceScopeFactory scopeFactory,
        ILogger<SessionRevocationCheck> logger
    )
    {
        this.cache = cache;
        this.scopeFactory = scopeFactory;
        this.logger = logger;
    }

    /// <summary>
    /// Cookie-authentication event that turns away the sign-in of a session that is no longer active.
    /// </summary>
    public async Task ValidatePrincipalAsync(CookieValidatePrincipalContext context)
    {
        ClaimsPrincipal? principal = context.Principal;
        string? sessionId = principal?.FindFirst("SessionId")?.Value;
        string? companyDB = principal?.FindFirst("CompanyDB")?.Value;
        // A principal without a session or company claim is not checked here and stays signed in.
        if (principal is null || string.IsNullOrEmpty(sessionId) || string.IsNullOrEmpty(companyDB))
        {
            return;
        }

        SessionState state = await GetStateAsync(companyDB, sessionId, principal);
        if (!state.IsActive)
        {
            // The session is over: the sign-in is rejected and its cookie is dropped.
            context.RejectPrincipal();
            // Signing out also deletes the cookie, so the browser stops sending a rejected ticket.
            await context.HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            return;
        }

        // Null permissions mean no user to resolve, a failed reading or an unchecked state; the
        // signed-in claims are kept as they are.
        if (state.Permissions is null || HasPermissions(principal, state.Permissions))
        {
            return;
        }

        // The administrator of this user rewrote the rights: the current cap replaces the signed-in
        // responsibilities.
        context.ReplacePrincipal(WithPermissions(principal, state.Permissions));

        // The cookie is reissued with the current permissions, except on bearer requests.
        if (!HeaderOrCookieManager.IsBearerRequest(context.HttpContext.Request))
        {
            // Renewal rewrites the cookie with the replaced principal; a bearer request carries no
            // cookie to reissue.
            context.ShouldRenew = true;
        }
    }

    /// <summary>Drops the cached state of a session - after an explicit logout.</summary>
    public void Forget(string companyDB, string sessionId)
    {
        cache.Remove(CacheKey(companyDB, sessionId));
    }

    /// <summary>
    /// The status of a session, read in its own short scope: the status row, with the lock of its
    /// user checked with it, and its resolved permissions.
    /// Status and permissions are cached together under one 30-second entry.
    /// A reading that could not be taken is let through unchecked and not cached, so the next
    /// request reads the database again.
    /// </summary>
    private async Task<SessionState> GetStateAsync(
        string companyDB,
        string sessionId,
        ClaimsPrincipal principal
    )
    {
        string key = CacheKey(companyDB, sessionId);
        // A null value stored under the key is treated as a miss and read again.
        if (cache.TryGetValue(key, out SessionState? cached) && cached is not null)
        {
            return cached;
        }

        // The scope is created outside the inner try so that the outer finally disposes it even
        // when the override or a repository lookup throws.
        AsyncServiceScope scope = scopeFactory.CreateAsyncScope();
        try
        {
            TenantProvider tenantProvider = scope.ServiceProvider.GetRequiredService<TenantProvider>();
            // The repositories in this scope read the company database of the signed-in claim, not
            // the tenant of the request; the inner finally clears the override before any caching
            // or return.
            tenantProvider.SetTenantOverride(companyDB);
            SessionState state;
            bool cacheable;
            try
            {
                var session = await scope.ServiceProvider.GetRequiredService<ISessionsRepository>().GetByKeyAsync(sessionId);
                if (session is null || !session.IsActive)
                {
                    // Revoked is returned before caching, so an ended session is read from the
                    // database again on every request until the cookie is gone.
                    return SessionState.Revoked;
                }

                // A locked SAP user ends the session just like a revoked one.
                if (await IsUserLockedAsync(scope.ServiceProvider, principal, companyDB, sessionId))
                {
                    logger.LogWarning("Session {SessionId} of {CompanyDB} refused: its SAP user is locked", sessionId, companyDB);
                    return SessionState.Revoked;
                }

                (bool resolved, IReadOnlyDictionary<string, string>? permissions) = await ResolvePermissionsAsync(
                    scope.ServiceProvider,
                    principal,
                    companyDB,
                    sessionId
                );
                state = new SessionState(true, permissions);
                // Only a state whose permissions were actually read is cached; a failed permission
                // reading keeps the signed-in claims for this one request only.
                cacheable = resolved;
            }
            catch (Exception ex)
            {
                logger.LogWarning(
                    ex,
                    "Session {SessionId} of {CompanyDB} could not be checked; the request is let through",
                    sessionId,
                    companyDB
                );
                // A failed check lets the request through and is not cached, so one database
                // failure never signs anyone out and the next request reads again.
                return SessionState.Unchecked;
            }
            finally
            {
                tenantProvider.ClearTenantOverride();
            }

            if (cacheable)
            {
                // Status and permissions share one entry, so a rights change and a kill wait the
                // same 30 seconds at most.
                cache.Set(key, state, ActiveSessionCacheTime);
            }

            return state;
        }
        finally
        {
            await scope.DisposeAsync();
        }
    }

    /// <summary>
    /// The status of the SAP user that signed in with a session.
    /// A user that is no longer readable counts as not locked - a missing UserCode claim or a failed reading never turns away a sign-in.
    /// </summary>
    private async Task<bool> IsUserLockedAsync(
        IServiceProvider services,
        ClaimsPrincipal principal,
        string companyDB,
        string sessionId
    )
    {
        string? userCode = principal.FindFirst("UserCode")?.Value;
        if (string.IsNullOrEmpty(userCode))
        {
            return false;
        }

        try
        {
            var user = await services.GetRequiredService<IAuthRepository>().GetUserInfoAsync(userCode);
            // A user that is not found counts as not locked.
            return user?.IsLocked == true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(
                ex,
                "The lock state of the user of session {SessionId} of {CompanyDB} could not be read",
                sessionId,
                companyDB
            );
            return false;
        }
    }

    /// <summary>
    /// The effective levels of the signed-in user, read inside the session's scope.
    /// No user to resolve for keeps the signed-in responsibilities; a reading that failed is
    /// not cached and keeps them only once.
    /// An API-key sign-in has its levels capped to the shared API-key permissions.
    /// </summary>
    private async Task<(bool Resolved, IReadOnlyDictionary<string, string>? Permissions)> ResolvePermissionsAsync(
        IServiceProvider services,
        ClaimsPrincipal principal,
        string companyDB,
        string sessionId
    )
    {
        string? userCode = principal.FindFirst("UserCode")?.Value;
        if (string.IsNullOrEmpty(userCode))
        {
            return (true, null);
        }

        try
        {
            EffectivePermissionsDto? effective = await services
                .GetRequiredService<IPermissionResolutionService>()
                .ResolveEffectivePermissionsAsync(userCode);
            if (principal.HasClaim("McpAuthMethod", "api-key"))
            {
                // The cap is applied before the claims are built, so an API-key sign-in never
                // gains a level beyond the shared permissions.
                effective = Infrastructure.Authorization.SharedApiKeyPermissions.Cap(effective);
            }

            return (true, PermissionClaims(effective));
        }
        catch (Exception ex)
        {
            logger.LogWarning(
                ex,
                "The permissions of session {SessionId} of {CompanyDB} could not be refreshed; the signed-in ones stay",
                sessionId,
                companyDB
            );
            return (false, null);
        }
    }

    /// <summary>
    /// The cached state of one session:
    /// <see cref="Unchecked"/> when no reading of it could be taken - never cached, so the next
    /// request reads the truth again; otherwise whether it is active, and the cap of its user when
    /// the cap could be read.
    /// </summary>
    private sealed record SessionState(bool IsActive, IReadOnlyDictionary<string, string>? Permissions)
    {
        public static readonly SessionState Revoked = new(false, null);
        public static readonly SessionState Unchecked = new(true, null);
    }

    /// <summary>
    /// The permission claims of the resolution result - superuser flag plus one per effective module, in the resolver's own
    /// Levels key space.
    /// </summary>
    internal static IReadOnlyDictionary<string, string> PermissionClaims(EffectivePermissionsDto effective)
    {
        Dictionary<string, string> claims = new(StringComparer.Ordinal)
        {
            ["IsSuperuser"] = effective.IsSuperuser ? "true" : "false",
        };

        foreach (KeyValuePair<string, string> level in effective.Levels)
        {
            // Levels are prefixed with "Perm:" so that IsPermissionClaim can tell them from every
            // other claim; for example the key "Sales" with value "Read" becomes the claim
            // "Perm:Sales" = "Read".
            claims["Perm:" + level.Key] = level.Value;
        }

        return claims;
    }

    private static bool IsPermissionClaim(Claim claim)
    {
        return claim.Type == "IsSuperuser" || claim.Type.StartsWith("Perm:", StringComparison.Ordinal);
    }

    /// <summary>
    /// Whether the principal already carries exactly these permission claims - the comparison
    /// that keeps an unchanged revalidation away from any write or re-sign.
    /// </summary>
    internal static bool HasPermissions(ClaimsPrincipal principal, IReadOnlyDictionary<string, string> permissions)
    {
        List<Claim> current = principal.Claims.Where(IsPermissionClaim).ToList();
        // Counts are compared first, so an extra or duplicated permission claim on the principal
        // counts as a change; values are compared ordinally.
        return current.Count == permissions.Count
            && current.All(claim => permissions.TryGetValue(claim.Type, out string? value) && value == claim.Value);
    }

    /// <summary>
    /// The same identity with the current permission claims: every non-permission claim of the signed-in
    /// principal as it is, then the current permission claims - the authentication type stays.
    /// </summary>
    internal static ClaimsPrincipal WithPermissions(
        ClaimsPrincipal principal,
        IReadOnlyDictionary<string, string> permissions
    )
    {
        // Non-permission claims are copied by type and value only, so issuer and claim properties
        // are not carried over.
        List<Claim> claims = principal
            .Claims.Where(claim => !IsPermissionClaim(claim))
            .Select(claim => new Claim(claim.Type, claim.Value))
            .ToList();
        claims.AddRange(permissions.Select(permission => new Claim(permission.Key, permission.Value)));

        // A principal whose identity has no authentication type gets the cookie scheme, so the new
        // identity is still authenticated.
        string authenticationType = principal.Identity?.AuthenticationType ?? CookieAuthenticationDefaults.AuthenticationScheme;
        return new ClaimsPrincipal(new ClaimsIdentity(claims, authenticationType));
    }

    private static string CacheKey(string companyDB, string sessionId)
    {
        // The company is part of the key, so equal session ids in two company databases never
        // share an entry.
        return "beas-session-active|" + companyDB + "|" + sessionId;
    }
}
