using BeasBusiness.Models.Permission;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;

namespace ValdaVex.Mcp;

/// <summary>
/// Per-tool authorization for the MCP bridge.
///
/// Every tool is matched against one well-known permission key, checked through the
/// same permission policies ("Perm:&lt;resource&gt;:&lt;level&gt;") the rest of the API
/// uses, so an MCP tool can never be more permissive than its REST counterpart.
/// </summary>
public static class McpAuthorization
{
    /// <summary>
    /// Throws an <see cref="ModelContextProtocol.McpException"/> - the SDK's one
    /// exception type whose message is guaranteed to reach the client - when the
    /// authenticated principal holds less than <paramref name="level"/> for the
    /// permission key <paramref name="resource"/>.
    /// </summary>
    public static async Task EnsureAsync(
        IHttpContextAccessor httpContextAccessor,
        IAuthorizationService authorizationService,
        string resource,
        AccessLevel level)
    {
        var user = httpContextAccessor.HttpContext?.User;
        if (user == null)
        {
            // Without a request context there is no principal to check, so the call is denied
            // rather than allowed.
            throw new ModelContextProtocol.McpException("Not authenticated.");
        }

        // The level goes into the policy name as its integer value, e.g. "Perm:items:2", so it has
        // to match the numeric form the registered policies use.
        var policyName = "Perm:" + resource + ":"
            + (int)level;

        var result = await authorizationService.AuthorizeAsync(user, policyName);
        if (!result.Succeeded)
        {
            throw new ModelContextProtocol.McpException(
                $"Not authorized: this operation requires '{level}' permission on '{resource}', "
                + "which your user does not have. An administrator can grant it in the user's "
                + "or group's permissions.");
        }
    }

    /// <summary>
    /// Gate for every registered write tool, keyed on the <c>mcp.write-tools</c>
    /// permission. Checking it server-side means a hand-crafted tools/call for a write
    /// tool fails exactly like one on an entity the principal lacks.
    /// </summary>
    public static Task EnsureWriteToolsAsync(
        IHttpContextAccessor httpContextAccessor,
        IAuthorizationService authorizationService)
    {
        return EnsureAsync(
            httpContextAccessor, authorizationService, "mcp.write-tools", AccessLevel.Read);
    }

    /// <summary>
    /// True when the principal's permission claim for this resource grants at least read
    /// access. The claim is read directly, without going through a policy.
    /// </summary>
    public static bool HasExplicitGrant(ClaimsPrincipal? user, string resource)
    {
        // A missing claim gives null to ParseCode; whether that counts as a grant depends on
        // ParseCode and Satisfies.
        var raw = user?.FindFirst("Perm:" + resource)?.Value;
        return AccessLevelExtensions.Satisfies(AccessLevelExtensions.ParseCode(raw), AccessLevel.Read);
    }
}
