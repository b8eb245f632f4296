using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Authorization;

namespace ValdaVex.Infrastructure.Authorization;

/// <summary>
/// Exigence d'autorisation : au moins un des ressources doit être accordé au
/// niveau requis ou supérieur.
/// </summary>
internal class PermissionRequirement : IAuthorizationRequirement
{
    /// <summary>
    /// Any one of these resources at the required level is enough; an empty list can never be
    /// satisfied except by a superuser.
    /// </summary>
    public IReadOnlyList<string> Resources { get; }

    public AccessLevel RequiredLevel { get; }

    /// <summary>
    /// Single-resource form, equivalent to a one-element list.
    /// </summary>
    public PermissionRequirement(string resource, AccessLevel requiredLevel)
        : this(new[] { resource }, requiredLevel)
    {
    }

    public PermissionRequirement(IReadOnlyList<string> resources, AccessLevel requiredLevel)
    {
        Resources = resources;
        RequiredLevel = requiredLevel;
    }
}
