/*
 * Wires an optional MCP server into the host in two steps. AddBeasMcpServer runs at service
 * registration and adds options, an API-key authentication scheme, a named HTTP client and the
 * tool, prompt and resource classes. MapBeasMcp runs on the built app and maps the endpoint. Both
 * methods read the Mcp settings and return early when Enabled is false, so a disabled server gets
 * no scheme, client, tools or route.
 */
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using ValdaVex.Mcp;
using ValdaVex.Mcp.Auth;
using ValdaVex.Mcp.Prompts;
using ValdaVex.Mcp.Resources;
using ValdaVex.Mcp.Tools;
using ModelContextProtocol.AspNetCore;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;

namespace ValdaVex.Extensions;

/// <summary>
/// Registers the optional Model Context Protocol server that exposes Beas's
/// OData resources to AI agents. The whole subsystem is gated by the
/// <c>Mcp:Enabled</c> setting; when disabled <see cref="AddBeasMcpServer"/> is
/// a no-op so embedded/offline profiles don't pay any MCP cost.
/// </summary>
public static class McpServiceCollectionExtensions
{
    /// <summary>
    /// Registers the MCP server, its options and authentication scheme.
    /// Call after OData / database / auth registration so the self-loop
    /// OData invoker can resolve its dependencies.
    /// </summary>
    public static IServiceCollection AddBeasMcpServer(this IServiceCollection services,
        IConfiguration configuration)
    {
        // The options are bound before the Enabled check. IOptions<McpOptions> therefore reflects
        // the section even when the server is off, which is how MapBeasMcp later sees Enabled
        // false.
        var section = configuration.GetSection("Mcp");
        services.Configure<McpOptions>(section);

        // The section is read once here because the registration choices below must be made now. A
        // missing section falls back to a default McpOptions, and its Enabled value decides.
        var options = section.Get<McpOptions>() ?? new McpOptions();
        if (!options.Enabled)
            return services;

        // API-key scheme for MCP clients (scheme name is what the endpoint's
        // AuthorizeData.AuthenticationSchemes points at).
        services.AddAuthentication()
            .AddScheme<McpApiKeyAuthenticationOptions, McpApiKeyAuthenticationHandler>(
                "McpApiKey",
                _ => { });

        // Self-loop OData invoker: an HTTP client that re-enters the pipeline
        // at /api/odata/* carrying the session cookie, reusing the same
        // OData controllers + MCP-Resource overlay as real clients.
        var verifySsl = configuration.GetValue("Mcp:VerifySSL", true);
        // Callers must request this client by the exact name "McpSelf". The handler lambda
        // captures verifySsl, so the value read at registration applies to every handler built
        // later.
        services.AddHttpClient("McpSelf")
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                // Dev cert is self-signed; certificate validation is skipped
                // only when explicitly disabled.
                ServerCertificateCustomValidationCallback = verifySsl
                    ? null
                    : (_, _, _, _) => true
            });

        // The read-only tools, prompts and resources are always registered once the server is
        // enabled. The builder is kept so that the opt-in tool groups below join the same server.
        var builder = services
            .AddMcpServer()
            .WithHttpTransport(transport =>
            {
                // Stateless: no per-session affinity; each request carries its
                // own cookie, so instances can scale out behind one DNS name.
                transport.Stateless = true;
            })
            .WithTools<ItemTools>()
            .WithTools<WorkOrderTools>()
            .WithTools<WorkOrderTimeTools>()
            .WithTools<ResourceTools>()
            .WithTools<QcTools>()
            .WithTools<MasterDataTools>()
            .WithTools<SalesOrderTools>()
            .WithTools<MrpTools>()
            .WithTools<MaintenanceTools>()
            .WithTools<RoutingTools>()
            .WithTools<QcPlanTools>()
            .WithTools<CalendarShiftTools>()
            .WithTools<CostingTools>()
            .WithTools<SchemaTool>()
            .WithTools<AnalyticsTools>()
            .WithPrompts<BeasMcpPrompts>()
            .WithResources<BeasMcpResources>();

        // Write tools need a second opt-in on top of Enabled. When EnableWriteTools is false,
        // agents see only the read-only set.
        if (options.EnableWriteTools)
        {
            builder
                .WithTools<WorkOrderWriteTools>()
                .WithTools<WorkOrderTimeWriteTools>()
                .WithTools<ResourceWriteTools>();
        }

        // The free-form OData query tool is gated separately and does not depend on
        // EnableWriteTools.
        if (options.EnableODataQueryTool)
        {
            builder.WithTools<ODataQueryTool>();
        }

        // Only the service collection is returned for chaining, not the MCP builder.
        return services;
    }

    /// <summary>
    /// Maps the MCP Streamable-HTTP endpoint (POST/GET/DELETE on the configured
    /// path). No-op when MCP is disabled.
    /// </summary>
    public static WebApplication MapBeasMcp(this WebApplication app)
    {
        // This resolves from the built container, so it sees the values bound in AddBeasMcpServer.
        var options = app.Services.GetRequiredService<Microsoft.Extensions.Options.IOptions<McpOptions>>().Value;
        if (!options.Enabled)
            return app;

        // Accept the Beas session cookie (Cookies) or an MCP API key
        // (McpApiKey scheme used by service clients).
        var authorize = new AuthorizeAttribute
        {
            AuthenticationSchemes = $"{CookieAuthenticationDefaults.AuthenticationScheme},McpApiKey"
        };

        // Both schemes are tried, and a request passes if either one yields an authenticated user.
        // The route comes from McpOptions.Path.
        app.MapMcp(options.Path).RequireAuthorization(authorize);

        return app;
    }
}
