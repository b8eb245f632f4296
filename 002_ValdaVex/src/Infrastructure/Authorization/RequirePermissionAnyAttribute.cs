using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Authorization;

namespace ValdaVex.Infrastructure.Authorization;

/// <summary>
/// Exige que l'utilisateur soit authentifié ET possède au moins l'un des
/// <paramref name="resources"/> à <paramref name="level"/> ou supérieur —
/// ou soit super-utilisateur.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
internal sealed class RequirePermissionAnyAttribute : AuthorizeAttribute
{
    public RequirePermissionAnyAttribute(AccessLevel level, params string[] resources)
    {
        // Builds "Perm:a|b:level" with the level as its integer value, the format the policy
        // provider parses; resource names must not contain '|'.
        Policy = $"{RequirePermissionAttribute.PolicyPrefix}{string.Join('|', resources)}:{(int)level}";
    }
}
