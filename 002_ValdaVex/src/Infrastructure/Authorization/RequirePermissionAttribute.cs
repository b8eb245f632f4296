using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Authorization;

namespace ValdaVex.Infrastructure.Authorization;

/// <summary>
/// Exige que l'utilisateur soit authentifié ET possède la ressource
/// <paramref name="resource"/> à <paramref name="level"/> ou supérieur —
/// ou soit super-utilisateur.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
internal class RequirePermissionAttribute : AuthorizeAttribute
{
    /// <summary>
    /// Must stay in step with the prefix parsed by PermissionPolicyProvider.
    /// </summary>
    public const string PolicyPrefix = "Perm:";

    public RequirePermissionAttribute(string resource, AccessLevel level = AccessLevel.Read)
    {
        // Example: ("items", Read) gives "Perm:items:" followed by the integer value of Read.
        Policy = $"{PolicyPrefix}{resource}:{(int)level}";
    }
}
