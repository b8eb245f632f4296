using BeasBusiness.Models.Permission;
using System.Security.Claims;

namespace ValdaVex.Infrastructure.Authorization;

/// <summary>
/// Readers of the claims a sign-in wrote.
/// </summary>
internal static class ClaimsPrincipalExtensions
{
    private const string UserCodeClaimType = "UserCode";
    private const string FallbackUserCode = "System";
    private const string IsSuperuserClaimType = "IsSuperuser";
    private const string PermissionClaimPrefix = "Perm:";

    /// <summary>
    /// Whether the caller holds unrestricted full control of <paramref name="resource"/>
    /// — either as a superuser or by an effective level that satisfies the top rung.
    /// </summary>
    /// <remarks>
    /// Read off the principal's claims rather than off the repository.
    /// </remarks>
    public static bool HasFullControl(this ClaimsPrincipal user, string resource)
    {
        // The superuser claim must be exactly "true"; HasClaim compares the value
        // case-sensitively.
        if (user.HasClaim(IsSuperuserClaimType, "true"))
        {
            return true;
        }

        // A missing permission claim passes null to ParseCode, whose result must not satisfy Write
        // when the caller lacks access.
        return (user.FindFirst(PermissionClaimPrefix + resource)?.Value).ParseCode()
            .Satisfies(AccessLevel.Write);
    }

    /// <summary>
    /// Whether the caller holds at least read access to any resource under
    /// <paramref name="prefix"/>, or is a superuser.
    /// </summary>
    public static bool HasAnyPermissionUnder(this ClaimsPrincipal user, string prefix)
    {
        var permissionPrefix = PermissionClaimPrefix + prefix;

        return user.HasClaim(IsSuperuserClaimType, "true") ||
               user.Claims.Any(claim => claim.Type.StartsWith(permissionPrefix, StringComparison.Ordinal) &&
                                        claim.Value.ParseCode().Satisfies(AccessLevel.Read));
    }

    /// <summary>
    /// The signed-in user's code from the claims written at sign-in, or the Beas
    /// system code when the token carried none.
    /// </summary>
    public static string UserCode(this ClaimsPrincipal user) =>
        user.FindFirst(UserCodeClaimType)?.Value ?? FallbackUserCode;
}
