using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Authorization;

namespace ValdaVex.Others.Authorization;

/// <summary>
/// Grants access when the caller is a superuser OR any of the required resource permissions
/// is at least as high as the required level. Multiple resources form the "any" grouping:
/// if none of them is granted, access is denied. The <see cref="AccessLevel"/> hierarchy is:
/// None &lt; List &lt; View &lt; Read &lt; Full. Claims are expected in the form
/// <c>Perm:&lt;ResourceName&gt;</c> (value = integer AccessLevel) plus
/// <c>IsSuperuser = true</c>.
/// </summary>
public class PermissionAuthorizationHandler : AuthorizationHandler<PermissionRequirement>
{
    public const string IsSuperuserClaimType = "IsSuperuser";
    public const string PermissionClaimPrefix = "Perm:";

    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
    {
        // Only the exact string value "true" counts as superuser.
        if (context.User.HasClaim(IsSuperuserClaimType, "true"))
        {
            context.Succeed(requirement);
            return Task.CompletedTask;
        }

        // Any single resource meeting the level is enough; if none does, the requirement is simply
        // not marked, so other handlers may still decide.
        foreach (string resource in requirement.Resources)
        {
            // A missing claim yields null, which goes to ParseCode as is.
            var raw = context.User.FindFirst(PermissionClaimPrefix + resource)?.Value;
            if (AccessLevelExtensions.ParseCode(raw).Satisfies(requirement.RequiredLevel))
            {
                context.Succeed(requirement);
                break;
            }
        }

        return Task.CompletedTask;
    }
}
