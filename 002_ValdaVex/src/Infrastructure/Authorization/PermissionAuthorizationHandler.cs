using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Authorization;

namespace ValdaVex.Infrastructure.Authorization;

/// <summary>
/// Accorde l'exigence si l'utilisateur est super-utilisateur, ou si l'une des
/// ressources listées est accordée au niveau requis ou supérieur.
/// </summary>
internal class PermissionAuthorizationHandler : AuthorizationHandler<PermissionRequirement>
{
    public const string IsSuperuserClaimType = "IsSuperuser";
    public const string PermissionClaimPrefix = "Perm:";

    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
    {
        // Un super-utilisateur passe partout.
        if (context.User.HasClaim(IsSuperuserClaimType, "true"))
        {
            context.Succeed(requirement);
            return Task.CompletedTask;
        }

        foreach (var resource in requirement.Resources)
        {
            // A missing claim gives a null code, which ParseCode turns into the level the handler
            // compares against.
            var code = context.User.FindFirst(PermissionClaimPrefix + resource)?.Value;
            var level = AccessLevelExtensions.ParseCode(code);
            if (level.Satisfies(requirement.RequiredLevel))
            {
                context.Succeed(requirement);
                // One matching resource suffices; the remaining resources are not inspected.
                break;
            }
        }
        // Not succeeding leaves the requirement unmet without calling Fail, so other handlers may
        // still grant it.
        return Task.CompletedTask;
    }
}
