/*
 * Registers bearer authentication for the MCP endpoint. A JWT bearer scheme validates tokens of
 * the configured authority and hands each one to McpOAuthPrincipalResolver. The MCP scheme
 * forwards authentication to that bearer scheme and publishes protected-resource metadata naming
 * the authority. Options are checked first, so missing settings stop startup instead of the first
 * request.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using ModelContextProtocol.AspNetCore.Authentication;

namespace ValdaVex.Mcp.Auth;

/// <summary>
/// Registers MCP bearer authentication: a JWT bearer scheme validating tokens of the realm
/// <see cref="McpOAuthOptions.Authority"/>, and the MCP scheme that forwards authentication to it and
/// serves the protected-resource metadata naming that realm as the authorization server.
/// </summary>
internal static class McpOAuthAuthentication
{
    /// <summary>The authentication scheme the OAuth login mode signs MCP requests in.</summary>
    public const string SchemeName = "McpOAuth";

    /// <summary>The <c>.well-known</c> prefix of the protected-resource metadata endpoint.</summary>
    private const string ResourceMetadataPath = "/.well-known/oauth-protected-resource";

    internal static AuthenticationBuilder AddBeasMcpOAuth(
        this AuthenticationBuilder authentication, McpOAuthOptions options, string mcpPath)
    {
        EnsureConfigured(options);
        authentication.AddJwtBearer(SchemeName, jwt =>
        {
            jwt.Authority = options.Authority;
            jwt.Audience = options.Audience;
            jwt.RequireHttpsMetadata = options.RequireHttpsMetadata;
            // Keep the raw JSON Web Token claim types instead of the default inbound mapping
            jwt.MapInboundClaims = false;
            if (!options.ValidateAuthorityCertificate)
            {
                // An explicit opt-in (Mcp:OAuth:ValidateAuthorityCertificate=false) for a test realm whose
                // certificate does not pass the machine trust when fetching configuration and signing keys.
                jwt.BackchannelHttpHandler = new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = (_, _, _, _) => true
                };
            }

            // The resolver is fetched from the request's service provider on each validated token
            // rather than captured at registration; it may fail the context or replace its
            // principal.
            jwt.Events = new JwtBearerEvents
            {
                // Authorization values that are not bearer JSON Web Tokens yield no result instead of a failure
                OnMessageReceived = SkipTokensThatAreNotJwt,
                OnTokenValidated = context => context.HttpContext.RequestServices
                    .GetRequiredService<McpOAuthPrincipalResolver>()
                    .ResolveAsync(context),
                // Suppress the default bearer challenge response
                OnChallenge = context =>
                {
                    context.HandleResponse();
                    return Task.CompletedTask;
                }
            };
        });

        authentication.AddMcp(mcp =>
        {
            // MCP requests are authenticated by the JWT scheme registered above, so both schemes
            // yield the same principal.
            mcp.ForwardAuthenticate = SchemeName;
            mcp.ResourceMetadata = new()
            {
                ResourceName = "Beas Manufacturing MCP server",
                AuthorizationServers = [options.Authority],
                ScopesSupported = [options.RequiredScope],
                BearerMethodsSupported = ["header"]
            };

            if (!string.IsNullOrEmpty(options.ResourceUrl))
            {
                var resourceUrl = new Uri(options.ResourceUrl);
                mcp.ResourceMetadata.Resource = resourceUrl.ToString();
                // The metadata address puts the resource path after the well-known prefix. A
                // ResourceUrl with path /api/mcp/ is served at
                // /.well-known/oauth-protected-resource/api/mcp on the same host, because the
                // leading slash resolves against the host root. A root path leaves just the
                // prefix.
                mcp.ResourceMetadataUri = new Uri(resourceUrl, ResourceMetadataPath + resourceUrl.AbsolutePath.TrimEnd('/'));
                // Returning here skips the per-request handler below, so a configured ResourceUrl
                // is announced unchanged whatever host the request arrived on.
                return;
            }

            // Without ResourceUrl the resource identifier is derived from the running host and path
            // base, matching the endpoint the client is talking to
            mcp.Events.OnResourceMetadataRequest = context =>
            {
                var request = context.HttpContext.Request;
                // Scheme, host, path base and mcpPath are concatenated; for example, path base
                // /app and mcpPath /mcp give a resource ending in /app/mcp.
                context.ResourceMetadata.Resource = $"{request.Scheme}://{request.Host}{request.PathBase}{mcpPath}";
                return Task.CompletedTask;
            };
        });

        return authentication;
    }

    private static Task SkipTokensThatAreNotJwt(MessageReceivedContext context)
    {
        var authorization = context.Request.Headers.Authorization.ToString();
        // The prefix is matched case-insensitively; a missing header becomes an empty string and
        // so yields no result.
        if (!authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            context.NoResult();
            return Task.CompletedTask;
        }

        var token = authorization["Bearer ".Length..].Trim();
        // A compact signed JWT has three dot-separated segments and so exactly two dots. An opaque
        // value such as abc, or one with more segments, is left to other schemes.
        if (token.Count(character => character == '.') != 2)
        {
            context.NoResult();
            return Task.CompletedTask;
        }

        // Setting Token hands the trimmed value to the handler in place of its own header parsing.
        context.Token = token;
        return Task.CompletedTask;
    }

    private static void EnsureConfigured(McpOAuthOptions options)
    {
        // Fail fast with a clear message instead of a deep stack trace on the first request
        if (string.IsNullOrWhiteSpace(options.Authority))
            throw new InvalidOperationException(
                "Mcp:OAuth:Enabled is true but Mcp:OAuth:Authority is empty. Set it to the SAP B1 IAM realm, " +
                "e.g. https://<host>:40020/auth/realms/sapb1.");
        if (string.IsNullOrWhiteSpace(options.Audience))
            throw new InvalidOperationException(
                "Mcp:OAuth:Enabled is true but Mcp:OAuth:Audience is empty. Set it to the Keycloak client id the " +
                "audience mapper stamps into MCP tokens.");
    }
}
