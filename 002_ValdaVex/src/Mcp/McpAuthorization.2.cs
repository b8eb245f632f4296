using System.Security.Claims;
using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp;

/// <summary>
/// MCP tools authorize through the same permission policies the REST API uses,
/// so a read-only user and an API-key request get the same answer over MCP as
/// they do over HTTP.
///
/// MCP tools cannot carry an [Authorize] attribute: the tools are discovered by
/// method, not by routing, and a denied call must surface as a tool error rather
/// than as an HTTP challenge mid-stream.
/// </summary>
public static class McpAuthorization
{
    public static async Task EnsureAsync(
        IHttpContextAccessor httpContextAccessor,
        IAuthorizationService authorizationService,
        string resource,
        AccessLevel level)
    {
        // Also throws when there is no current HttpContext, e.g. a tool invoked outside a request.
        var principal = httpContextAccessor.HttpContext?.User
            ?? throw new McpException("Not authenticated.");

        // Policy name format, e.g. resource "Items" with level value 2 gives "Perm:Items:2"; it
        // relies on the numeric value of AccessLevel, so renumbering the enum changes which policy
        // is asked for.
        var policy = $"Perm:{resource}:{(int)level}";
        var result = await authorizationService.AuthorizeAsync(principal, policy);

        if (!result.Succeeded)
        {
            throw new McpException(
                $"Not authorized: this operation requires '{level}' permission on '{resource}', " +
                $"which your session does not have. Read-only users and API-key sessions cannot perform writes.");
        }
    }
}
