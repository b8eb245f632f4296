using System.Reflection;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Permissions;
using BeasBusiness.Others.Telemetry;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Models.Analytics;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Services.Implementations.Views.Analytics;
using BeasBusiness.Services.Implementations.System.Attachments;
using BeasBusiness.Services.Implementations.System.Audit;
using BeasBusiness.Services.Implementations.System.CustomIcons;
using BeasBusiness.Services.Implementations.System.Files;
using BeasBusiness.Services.Implementations.System.Images;
using BeasBusiness.Services.Implementations.System.Metadata;
using BeasBusiness.Services.Implementations.System.Mcp;
using BeasBusiness.Services.Implementations.System.BeasIcons;
using BeasBusiness.Services.Implementations.System.Permissions;
using BeasBusiness.Services.Implementations.System.SapUsers;
using BeasBusiness.Services.Implementations.System.SystemSettings;
using BeasBusiness.Services.Implementations.System.BeasWebSysSetup;
using BeasBusiness.Services.Implementations.System.CompanyInfo;
using BeasBusiness.Services.Implementations.Entities.Sessions;
using BeasBusiness.Services.Implementations.System.Auth;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.System.Auth;
using BeasBusiness.Services.Repositories.System.Permissions;
using BeasBusiness.Services.Repositories.System.Mcp;
using BeasBusiness.Data;
using BeasBusiness.Others.Auth;
using BeasBusiness.Others.Shared;
using ValdaVex.Infrastructure.Authentication;
using BeasBusiness.Services.Repositories.Views;
using ValdaVex.Workers;
using Microsoft.Extensions.Options;
using Scrutor;

namespace ValdaVex.Extensions;

/// <summary>
/// Extension methods para organizar el DI de ValdaVex en sub-blocks coherentes.
/// Cada Add* extiende un bloque del observatorio.
/// </summary>
internal static class ServiceCollectionExtensions
{
    internal static IServiceCollection AddAuthServices(this IServiceCollection services)
    {
        services.AddScoped<ISessionEncryptionService, SessionEncryptionService>();
        services.AddScoped<ISessionsRepository, SessionsService>();

        services.AddScoped<ISessionRenewalService, SessionRenewalService>();

        // The orchestrator is a singleton because the hosted service is itself a singleton and
        // cannot take scoped dependencies directly.
        services.AddSingleton<SessionCleanupOrchestrator>();
        services.AddHostedService<SessionCleanupBackgroundService>();

        services.AddScoped<IAuthRepository, AuthService>();
        // The nonce cache must be a singleton so that a nonce seen in one request is still known
        // in the next; if it were scoped, each request would start with an empty cache.
        services.AddSingleton<IAutoLoginNonceCache, AutoLoginNonceCache>();
        services.AddScoped<IAutoLoginRepository, AutoLoginService>();

        services.AddScoped<ISapB1IamClient, SapB1IamClient>();
        // Registered as a singleton, the validator lives for the whole process, so any state it
        // keeps is shared across requests.
        services.AddSingleton<SapB1IamTokenValidator>();

        services.AddScoped<SchemaMigrator>();

        return services;
    }

    internal static IServiceCollection AddViewRepositories(this IServiceCollection services)
    {
        // Every class in the Views namespace that passes IsRegistrableService is registered as
        // scoped under each interface it implements, so a class with two interfaces is resolvable
        // by both.
        services.Scan(scan => scan
            .FromAssemblyOf<BeasBusiness.Services.Implementations.Entities.Items.ItemsService>()  // cualquier clase del assembly
            .AddClasses(c => c
                .InNamespaces("BeasBusiness.Services.Implementations.Views")
                .Where(IsRegistrableService))
            .AsImplementedInterfaces()
            .WithScopedLifetime());
        return services;
    }

    /// <summary>
    /// Scan automático de repos Entities: todas las clases en el namespace
    /// BeasBusiness.Services.Implementations.Entities.* se registran como el interface que implementan
    /// con lifetime Scoped. Mismo patrón que AddViewRepositories (catálogo SAP read-through).
    /// </summary>
    internal static IServiceCollection AddEntityRepositories(this IServiceCollection services)
    {
        // The scan also matches nested namespaces under Entities, so a new class placed there is
        // registered automatically; adding it by hand as well would register the interface twice,
        // and the last registration wins for a single resolve.
        services.Scan(scan => scan
            .FromAssemblyOf<BeasBusiness.Services.Implementations.Entities.Items.ItemsService>()
            .AddClasses(c => c
                .InNamespaces("BeasBusiness.Services.Implementations.Entities")
                .Where(IsRegistrableService))
            .AsImplementedInterfaces()
            .WithScopedLifetime());
        return services;
    }

    /// <summary>
    /// Reglas del scan: descarta clases anidadas (los <c>Dto</c> de cada service son públicos, pero si quedara
    /// alguna nested no debe entrar) y cualquier cosa que herede de <c>Exception</c> (los services pueden ahora
    /// declarar tipos de error públicos en el mismo archivo del repositorio).
    /// </summary>
    private static bool IsRegistrableService(Type type)
    {
        // Nested types and exceptions are filtered out because AsImplementedInterfaces would
        // otherwise register them as services, for example an exception that implements
        // ISerializable.
        if (type.IsNested) return false;
        if (typeof(Exception).IsAssignableFrom(type)) return false;
        return true;
    }

    internal static IServiceCollection AddSystemServices(this IServiceCollection services)
    {
        services.AddScoped<ICustomIconsRepository, CustomIconsService>();
        services.AddScoped<IMcpCallLogsRepository, McpCallLogsService>();
        services.AddScoped<IFileStoreRootsRepository, FileStoreRootsService>();
        services.AddScoped<IAttachmentRulesRepository, AttachmentRulesService>();
        services.AddScoped<IAttachmentsRepository, AttachmentsService>();
        services.AddScoped<ISapImagesRepository, SapImagesService>();
        services.AddScoped<ISapAttachmentsRepository, SapAttachmentsService>();
        services.AddScoped<IBeasIconsRepository, BeasIconsService>();
        services.AddScoped<ISchemaConstraintsProvider, SchemaConstraintsProvider>();
        services.AddScoped<IMetadataService, MetadataService>();
        services.AddScoped<ISystemSettingsRepository, SystemSettingsService>();
        services.AddScoped<IBeasWebSysSetupRepository, BeasWebSysSetupService>();
        services.AddScoped<ICompanyInfoRepository, CompanyInfoService>();

        // CustomField model-state registry — US-AP.3: SchemaMigrator y Provider son scoped,
        // pero el registro singleton de modelos custom persiste durante la vida del proceso.
        var customFieldModelState = new CustomFieldModelState();
        // The same instance goes into the static Shared field and into the container, so code that
        // reads Shared and code that resolves the singleton see the same state; it must be
        // assigned before the first request runs.
        CustomFieldModelState.Shared = customFieldModelState;
        services.AddSingleton(customFieldModelState);

        // CustomField fail-fast diagnostics - src/CUSTOM_FIELD_DESIGN.md §10.6.
        // Singleton thread-safe; se puebla al boot con el snapshot de IgnoreViewMetadata
        // y se consulta en runtime al loggear errores de materialización.
        services.AddSingleton<CustomFieldDiagnostics>();

        // Permissions (B.4.2) — registry singleton + tres repos scoped + resolution scoped.
        services.AddSingleton<IPermissionRegistry, PermissionRegistry>();
        services.AddScoped<IPermissionsRepository, PermissionsService>();
        services.AddScoped<IGroupPermissionsRepository, GroupPermissionsService>();
        services.AddScoped<IUserPermissionsRepository, UserPermissionsService>();
        services.AddScoped<IPermissionResolutionService, PermissionResolutionService>();

        // SAP Users (admin de usuarios SAP B1): registro manual del repositorio y su service.
        services.AddScoped<ISapUsersRepository, SapUsersService>();

        return services;
    }

    internal static IServiceCollection AddAuditServices(this IServiceCollection services)
    {
        // The registries and the config cache are singletons that scoped interceptors read, so
        // they must not depend on scoped services.
        services.AddSingleton<IAuditableEntityRegistry, AuditableEntityRegistry>();
        services.AddSingleton<IAuditConfigCache, AuditConfigCache>();
        services.AddScoped<IAuditContext, AuditContext>();
        services.AddScoped<AuditInterceptor>();
        services.AddScoped<IAuditLogsRepository, AuditLogsService>();
        services.AddScoped<IAuditConfigsRepository, AuditConfigsService>();

        return services;
    }

    /// <summary>
    /// Webhooks salientes — registry de entidades liviano (espejo de <c>AddAuditServices</c>),
    /// publisher con lista negra, interceptor del ciclo CommitAsync, sender HTTP con validador anti-SSRF
    /// y el BackgroundService que despacha los outbox PendingSend. El HttpClient "Webhook" se crea acá
    /// para que la guarda de conexiones sea el único camino HTTP hacia URLs externas del emisor.
    /// </summary>
    internal static IServiceCollection AddWebhookServices(this IServiceCollection services, IConfiguration config)
    {
        // Binding is lazy, so a missing Webhooks section gives default settings rather than a
        // startup error.
        services.Configure<WebhookSettings>(config.GetSection("Webhooks"));

        services.AddSingleton<IWebhookEntityRegistry, WebhookEntityRegistry>();
        // Interceptors are scoped so they share the request's audit or webhook context and its
        // unit of work.
        services.AddScoped<WebhookEventInterceptor>();
        services.AddScoped<IWebhookEventPublisher, WebhookEventPublisher>();
        // The sender and the dispatch orchestrator are singletons for the background dispatcher,
        // which should get its HTTP clients through the factory rather than holding scoped state.
        services.AddSingleton<WebhookSender>();
        services.AddSingleton<WebhookDispatchOrchestrator>();
        services.AddHostedService<WebhookDispatcherBackgroundService>();

        // The client timeout is read from WebhookSettings when the named client is created, so a
        // TimeoutSeconds of zero or below makes creation throw instead of sending with no limit.
        services.AddHttpClient("Webhook", (serviceProvider, client) =>
            {
                var options = serviceProvider.GetRequiredService<IOptions<WebhookSettings>>();
                client.Timeout = TimeSpan.FromSeconds(options.Value.TimeoutSeconds);
            })
            .ConfigurePrimaryHttpMessageHandler(serviceProvider =>
            {
                var settings = serviceProvider.GetRequiredService<IOptions<WebhookSettings>>().Value;
                // AllowAutoRedirect stays false in every case, because following a Location header
                // would open a second connection whose target was never validated.
                var handler = new SocketsHttpHandler
                {
                    // La respuesta 3xx se trata como fallo (no se sigue el Location).
                    AllowAutoRedirect = false
                };
                // With AllowPrivateNetwork set, the handler gets no ConnectCallback, so the
                // resolved address is not checked when connecting and private or internal hosts
                // become reachable; only the redirect rule remains.
                if (!settings.AllowPrivateNetwork)
                {
                    // Guarda de conexiones: revalida la IP real al conectar (anti DNS rebinding).
                    handler.ConnectCallback = WebhookUrlValidator.CreateGuardedConnectCallback();
                }
                return handler;
            });

        return services;
    }

    /// <summary>
    /// Cliente HTTP del "Iframe inseguro": el pre-vuelo HEAD que decide si un dato <c>iframe</c> se renderiza
    /// directo. Comparte la guarda de conexiones del Webhook Out (cuyo callback es estático), así que un destino
    /// interno/privado tampoco se puede sondear. La decisión se cachea; no hay reintento (HEAD único, timeout corto).
    /// </summary>
    internal static IServiceCollection AddIframePreflightClient(this IServiceCollection services)
    {
        // This handler always installs the guarded callback and has no setting to turn it off, so
        // the pre-check cannot reach private hosts even when webhooks are allowed to.
        services.AddHttpClient("IframePreflight")
            .ConfigurePrimaryHttpMessageHandler(() => new SocketsHttpHandler
            {
                // La respuesta 3xx se trata como fallo (no se sigue el Location).
                AllowAutoRedirect = false,
                // Guarda de conexiones: revalida la IP real al conectar (anti DNS rebinding).
                ConnectCallback = WebhookUrlValidator.CreateGuardedConnectCallback()
            })
            .ConfigureHttpClient(client => client.Timeout = TimeSpan.FromSeconds(5));

        return services;
    }

    /// <summary>
    /// Analíticas de uso: ingesta async (canal + background service unico) y worker de agregacion diaria.
    /// </summary>
    internal static IServiceCollection AddAnalyticsServices(this IServiceCollection services, IConfiguration config)
    {
        // Lecturas OData sobre las tablas de analítica (la escritura la hace el hosted service directo).
        services.AddScoped<IAnalyticsRepository, AnalyticsService>();

        // Ingesta async de api-calls: escritor único, fire-and-forget acotado.
        services.AddSingleton<ApiCallQueue>();
        // A single hosted writer drains the singleton queue, so writes from the queue run one at a
        // time.
        services.AddHostedService<ApiCallWriter>();

        // Analytics MCP/PATCH: agregacion de api-attempts + sync de HDB hacia telemetry-collector.
        services.Configure<AnalyticsSettings>(config.GetSection("Analytics"));
        services.AddSingleton<AnalyticsAggregationOrchestrator>();
        services.AddSingleton<TelemetryAccessTokenProvider>();
        services.AddSingleton<TelemetryCollectorClient>();
        services.AddSingleton<AnalyticsSyncOrchestrator>();
        services.AddHostedService<AnalyticsDailyAggregationService>();
        services.AddHostedService<AnalyticsSyncBackgroundService>();
        // The named client uses default settings; unlike Webhook and IframePreflight it has no
        // connection guard or redirect restriction.
        services.AddHttpClient("AnalyticsSync");

        return services;
    }

}
