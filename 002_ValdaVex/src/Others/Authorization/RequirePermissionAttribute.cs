using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Authorization;

namespace ValdaVex.Others.Authorization;

/// <summary>
/// Declares that the action requires the caller to have <paramref name="resource"/>
/// with a level at least as high as <paramref name="level"/>. Superusers always pass.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public class RequirePermissionAttribute : AuthorizeAttribute
{
    /// <summary>
    /// Must equal the prefix PermissionPolicyProvider parses; it matches the claim prefix only by
    /// value.
    /// </summary>
    public const string PolicyPrefix = "Perm:";

    /// <summary>
    /// Produces "Perm:&lt;resource&gt;:&lt;int level&gt;"; a resource containing "|" would be read
    /// as several alternatives.
    /// </summary>
    public RequirePermissionAttribute(string resource, AccessLevel level = AccessLevel.List)
    {
        Policy = PolicyPrefix + resource + ":" + (int)level;
    }
}

/// <summary>
/// Declares that the action requires the caller to have at least one of the given
/// <paramref name="resources"/> with a level at least as high as <paramref name="level"/>.
/// Superusers always pass. Typical use: views that surface data across several entities,
/// letting the caller through as soon as they can read any single one of them. Because it is
/// declared independently, it composes with <see cref="RequirePermissionAttribute"/> through
/// normal AND semantics: stacking e.g. <c>[RequirePermission("ItemWarehouse")]</c> with
/// <c>[RequirePermissionAny(AccessLevel.Full, "Item", "Warehouse")]</c> requires every
/// annotation to pass.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
public sealed class RequirePermissionAnyAttribute : AuthorizeAttribute
{
    public RequirePermissionAnyAttribute(AccessLevel level, params string[] resources)
    {
        // Names are joined with "|", so Full with "Item" and "Warehouse" gives
        // "Perm:Item|Warehouse:<int of Full>". With no resources the policy has an empty resource
        // part and is passed to the default provider.
        Policy = RequirePermissionAttribute.PolicyPrefix + string.Join('|', resources) + ":" + (int)level;
    }
}
