/*
 * Routes authorization outcomes for requests on the MCP path to specific schemes and sends
 * everything else to ASP.NET Core's default handler. The path and the OAuth switch are read once
 * through IOptions at construction, so changing them needs a restart. Each request is then sorted
 * by path prefix and by the result's Challenged and Forbidden flags.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.Extensions.Options;

namespace ValdaVex.Mcp.Auth;

/// <summary>
/// Decides how unauthenticated and forbidden requests to the MCP path are answered.
/// </summary>
/// <remarks>
/// Under the MCP path a challenge goes to the MCP OAuth scheme (when enabled) and to the cookie
/// scheme, and a forbidden result goes to the cookie scheme. All other requests get the default
/// handling.
/// </remarks>
public sealed class McpAuthorizationResultHandler : IAuthorizationMiddlewareResultHandler
{
    private readonly PathString mcpPath;
    private readonly bool oauthEnabled;
    /// <summary>
    /// One default handler instance is kept and reused for every request.
    /// </summary>
    private readonly AuthorizationMiddlewareResultHandler defaultHandler = new();

    public McpAuthorizationResultHandler(IOptions<McpOptions> options)
    {
        mcpPath = new PathString(options.Value.Path);
        oauthEnabled = options.Value.OAuth.Enabled;
    }

    public async Task HandleAsync(
        RequestDelegate next,
        HttpContext context,
        AuthorizationPolicy policy,
        PolicyAuthorizationResult authorizeResult)
    {
        // Anything outside /mcp keeps the default handling.
        if (!context.Request.Path.StartsWithSegments(mcpPath))
        {
            await defaultHandler.HandleAsync(next, context, policy, authorizeResult);
            return;
        }

        if (authorizeResult.Challenged)
        {
            // Both challenges write to the same response, the OAuth scheme first and then the
            // cookie scheme.
            if (oauthEnabled)
                await context.ChallengeAsync("McpAuth");

            await context.ChallengeAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            return;
        }

        if (authorizeResult.Forbidden)
        {
            await context.ForbidAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            return;
        }

        // Requests that are neither challenged nor forbidden reach the default handler, which
        // continues the pipeline.
        await defaultHandler.HandleAsync(next, context, policy, authorizeResult);
    }
}
