/*
 * Registers the MCP server with its authentication, then adds the API-key throttle middleware and
 * maps the authorized endpoint. All three methods read McpOptions bound from the "Mcp" section and
 * return early when Enabled is false, so a disabled MCP gets no services, middleware or endpoint.
 * The authentication schemes registered in AddBeasMcpServer must match the scheme names that
 * MapBeasMcp lists in its authorization requirement.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using ValdaVex.Mcp;
using ValdaVex.Mcp.Auth;
using ValdaVex.Mcp.Prompts;
using ValdaVex.Mcp.Resources;
using ValdaVex.Mcp.Tools;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ValdaVex.Extensions;

/// <summary>
/// Rejestracja i mapowanie serwera MCP (HTTP) wraz z uwierzytelnianiem (API key, opcjonalnie OAuth).
/// </summary>
internal static class McpServiceCollectionExtensions
{
    internal static IServiceCollection AddBeasMcpServer(this IServiceCollection services, IConfiguration configuration)
    {
        var mcpSection = configuration.GetSection("Mcp");
        // Options are bound before the Enabled check, so UseBeasMcpApiKeyThrottle and MapBeasMcp
        // can still read Enabled from IOptions when MCP is off and skip their work.
        services.Configure<McpOptions>(mcpSection);
        // Get returns null when the section is missing, so a fresh McpOptions supplies the default
        // values in that case.
        var mcpOptions = mcpSection.Get<McpOptions>() ?? new McpOptions();
        if (mcpOptions.Enabled == false)
        {
            return services;
        }

        services.AddMemoryCache();
        // TryAdd keeps any TimeProvider registered earlier, such as a fake clock in tests, and
        // falls back to the system clock otherwise.
        services.TryAddSingleton(TimeProvider.System);
        services.AddSingleton<McpApiKeyThrottle>();
        services.AddScoped<McpIdentityFactory>();
        services.AddScoped<McpOAuthPrincipalResolver>();
        services.AddSingleton<IAuthorizationMiddlewareResultHandler, McpAuthorizationResultHandler>();

        // API key: własny schemat uwierzytelniania MCP.
        var authBuilder = services.AddAuthentication()
            .AddScheme<McpApiKeyAuthenticationOptions, McpApiKeyAuthenticationHandler>("McpApiKey", _ => { });

        // OAuth — tylko gdy włączony w konfiguracji Mcp:OAuth.
        if (mcpOptions.OAuth.Enabled)
        {
            // The OAuth schemes receive the MCP path, and they are added only on this branch.
            // MapBeasMcp therefore adds their names under the same OAuth.Enabled condition.
            authBuilder.AddBeasMcpOAuth(mcpOptions.OAuth, mcpOptions.Path);
        }

        // A missing key yields true, so certificate checks stay on unless Mcp:VerifySSL is
        // explicitly set to false.
        var verifySsl = configuration.GetValue("Mcp:VerifySSL", true);
        services.AddHttpClient("McpSelf")
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                // Tylko połączenie MCP do własnego serwera. Przy VerifySSL=false akceptowany certyfikat self-signed/hostname-mismatch (dev); przy VerifySSL=true domyślna weryfikacja.
                ServerCertificateCustomValidationCallback = verifySsl
                    ? null
                    : (_, _, _, _) => true,
                // Host odczytuje i wysyła cookie sam — handler nie może dokładać własnego pojemnika ciasteczek.
                UseCookies = false,
            });

        // Stateless = false keeps per-session state on the server between Streamable HTTP
        // requests. Tool, prompt and resource classes are registered one by one here, so a new
        // tool class must be added to this chain before clients can see it.
        services
            .AddMcpServer()
            .WithHttpTransport(transport => transport.Stateless = false)
            // Filtry wywołań narzędzi: audyt, potem redakcja danych osobowych.
            .WithRequestFilters(filters =>
            {
                // Filters are added in this order: auditing first, then redaction of personal
                // data.
                filters.AddCallToolFilter(McpCallFilters.AuditCalls);
                filters.AddCallToolFilter(McpCallFilters.RedactPersonalData);
            })
            .AddAuthorizationFilters()
            .WithTools<ItemTools>()
            .WithTools<WorkOrderTools>()
            .WithTools<WorkOrderTimeTools>()
            .WithTools<ResourceTools>()
            .WithTools<QcTools>()
            .WithTools<MasterDataTools>()
            .WithTools<SalesOrderTools>()
            .WithTools<MrpTools>()
            .WithTools<MaintenanceTools>()
            .WithTools<ComplaintTools>()
            .WithTools<RoutingTools>()
            .WithTools<QcPlanTools>()
            .WithTools<CalendarShiftTools>()
            .WithTools<CostingTools>()
            .WithTools<SchemaTool>()
            .WithTools<AnalyticsTools>()
            .WithTools<PlanningTools>()
            .WithTools<InventoryTools>()
            .WithTools<BillOfMaterialTools>()
            .WithTools<PurchasingTools>()
            .WithTools<ShopFloorTools>()
            .WithTools<ApsTools>()
            .WithTools<WorkOrderWriteTools>()
            .WithTools<WorkOrderTimeWriteTools>()
            .WithTools<ResourceWriteTools>()
            .WithTools<ODataQueryTool>()
            .WithPrompts<BeasMcpPrompts>()
            .WithResources<BeasMcpResources>();
        return services;
    }

    /// <summary>
    /// Rejestruje <see cref="McpApiKeyThrottleMiddleware"/> w pipeline, gdy MCP jest włączony.
    /// </summary>
    internal static WebApplication UseBeasMcpApiKeyThrottle(this WebApplication app)
    {
        // Options are read once while the pipeline is built, so this method needs AddBeasMcpServer
        // to have bound the "Mcp" section.
        var mcpOptions = app.Services.GetRequiredService<IOptions<McpOptions>>().Value;
        if (mcpOptions.Enabled == false)
        {
            return app;
        }

        app.UseMiddleware<McpApiKeyThrottleMiddleware>();

        return app;
    }

    /// <summary>
    /// Mapuje endpoint MCP (Streamable HTTP) na <c>{Mcp.Path}</c> — POST/GET(SSE)/DELETE bieżącej specyfikacji.
    /// </summary>
    internal static WebApplication MapBeasMcp(this WebApplication app)
    {
        var mcpOptions = app.Services.GetRequiredService<IOptions<McpOptions>>().Value;
        if (mcpOptions.Enabled == false)
        {
            return app;
        }

        var logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("ValdaVex.Mcp");
        // Logging the effective configuration happens once at startup, before the endpoint is
        // mapped.
        McpApiKeySettings.LogConfiguration(mcpOptions, logger);
        WarnAboutRemovedSettings(app.Configuration.GetSection("Mcp"), logger);

        // Dopuszczone schematy: cookie i API key, a przy włączonym OAuth także schematy OAuth.
        var schemes = new List<string> { "Cookies", "McpApiKey" };
        // Example: with OAuth off, the requirement is "Cookies,McpApiKey". With OAuth on, it is
        // "Cookies,McpApiKey,McpOAuth,McpAuth".
        if (mcpOptions.OAuth.Enabled == true)
        {
            schemes.Add("McpOAuth");
            schemes.Add("McpAuth");
        }

        // Any one of the listed schemes can authenticate the caller. Requests that fail
        // authorization go through McpAuthorizationResultHandler, which is registered above.
        app.MapMcp(mcpOptions.Path)
            .RequireAuthorization(new AuthorizeAttribute { AuthenticationSchemes = string.Join(',', schemes) });

        return app;
    }

    private static readonly string[] RemovedSettings = ["EnableWriteTools", "EnableODataQueryTool", "RequireWriteConfirmation", "RedactPersonalData"];

    private static void WarnAboutRemovedSettings(IConfigurationSection section, ILogger logger)
    {
        // A key counts as stale when it has any value under Mcp. Example: if Mcp:EnableWriteTools
        // is set, stale becomes ["Mcp:EnableWriteTools"].
        var stale = RemovedSettings.Where(key => section[key] != null).Select(key => "Mcp:" + key).ToList();
        if (stale.Count == 0)
        {
            return;
        }

        // The warning names the per-user permissions that took the place of these settings, so an
        // administrator can move the old values over to them.
        logger.LogWarning(
            "{Settings} no longer have any effect and can be removed from appsettings.json. What an AI client may do is now granted per user: {WriteTools}, {ODataQuery}, {WriteWithoutConfirmation} and {PersonalData}.",
            string.Join(", ", stale),
            "mcp.write-tools",
            "mcp.odata-query",
            "mcp.write-without-confirmation",
            "mcp.personal-data");
    }
}
