using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Authorization;

namespace ValdaVex.Others.Authorization;

/// <summary>
/// Requirement: the caller must have at least one of <see cref="Resources"/> with a
/// level >= <see cref="RequiredLevel"/>, OR be a superuser. A single resource gives the
/// classic "exact name" check; multiple resources give the "any of" check.
/// </summary>
public class PermissionRequirement : IAuthorizationRequirement
{
    public IReadOnlyList<string> Resources { get; }
    public AccessLevel RequiredLevel { get; }

    /// <summary>
    /// Single-resource form; it is equivalent to a one-element list.
    /// </summary>
    public PermissionRequirement(string resource, AccessLevel requiredLevel)
        : this(new[] { resource }, requiredLevel) { }

    /// <summary>
    /// The list is stored as given, not copied.
    /// </summary>
    public PermissionRequirement(IReadOnlyList<string> resources, AccessLevel requiredLevel)
    {
        Resources = resources;
        RequiredLevel = requiredLevel;
    }
}
