/*
 * Groups the application's dependency-injection registrations into one extension method per area:
 * sessions and login, scanned view and entity repositories, system services, audit, webhooks and
 * analytics. Repositories are mostly scoped, so each request scope gets its own instances. Caches,
 * registries and orchestrators are singletons that the hosted background services registered
 * beside them can hold for the life of the process. The two repository scans register every
 * qualifying class under all of its interfaces. Webhooks and Analytics bind settings sections that
 * the named HTTP clients and services read when they are resolved.
 */
using ValdaVex.HostedServices;
using BeasBusiness.Data;
using BeasBusiness.Models.Analytics;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Auth;
using BeasBusiness.Others.Permissions;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Services.Implementations.Entities.Items;
using BeasBusiness.Services.Implementations.Entities.Sessions;
using BeasBusiness.Services.Implementations.System.Attachments;
using BeasBusiness.Services.Implementations.System.Audit;
using BeasBusiness.Services.Implementations.System.Auth;
using BeasBusiness.Services.Implementations.System.BeasIcons;
using BeasBusiness.Services.Implementations.System.BeasWebSysSetup;
using BeasBusiness.Services.Implementations.System.CompanyInfo;
using BeasBusiness.Services.Implementations.System.CustomIcons;
using BeasBusiness.Services.Implementations.System.Images;
using BeasBusiness.Services.Implementations.System.Metadata;
using BeasBusiness.Services.Implementations.System.Permissions;
using BeasBusiness.Services.Implementations.System.SapUsers;
using BeasBusiness.Services.Implementations.System.SystemSettings;
using BeasBusiness.Services.Implementations.Views.Analytics;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.System.Auth;
using BeasBusiness.Services.Repositories.System.Permissions;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.Extensions.Options;
using Scrutor;

namespace ValdaVex.Extensions;

internal static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers session, renewal, cleanup and login services.
    /// </summary>
    internal static IServiceCollection AddAuthServices(
        this IServiceCollection services)
    {
        services.AddScoped<ISessionEncryptionService, SessionEncryptionService>();
        services.AddScoped<ISessionsRepository, SessionsService>();
        services.AddScoped<ISessionRenewalService,
            SessionRenewalService>();
        // The host creates a hosted service once, so dependencies it takes through its constructor
        // must be singleton or transient. That is why the cleanup orchestrator is a singleton;
        // scoped services could only come from a scope created explicitly.
        services.AddSingleton<SessionCleanupOrchestrator>();
        services.AddHostedService<SessionCleanupBackgroundService>();
        services.AddScoped<IAuthRepository, AuthService>();

        // Auto-login handoff: the URL-carried nonce cache + the login
        // repository the controller drives.
        services.AddSingleton<IAutoLoginNonceCache, AutoLoginNonceCache>();
        // The login repository is scoped, but the nonce cache above is a singleton. A nonce stored
        // during one request therefore survives to be found by a later request.
        services.AddScoped<IAutoLoginRepository, AutoLoginService>();

        // SchemaMigrator is registered by its concrete type, so it must be resolved as
        // SchemaMigrator and not through an interface.
        services.AddScoped<SchemaMigrator>();

        return services;
    }

    internal static IServiceCollection AddViewRepositories(
        this IServiceCollection services)
    {
        _ = services.Scan(scan =>
        {
            // InNamespaces also matches sub-namespaces, so classes in deeper folders are picked
            // up. Each implemented interface becomes its own scoped registration.
            _ = scan.FromAssemblyOf<ItemsService>()
                .AddClasses(c => c.InNamespaces("BeasBusiness.Services.Implementations.Views")
                    // Nested repository-helper types are not services, exclude them explicitly
                    .Where(IsRegistrableService))
                .AsImplementedInterfaces()
                .WithScopedLifetime();
        });

        // Returns the same collection so calls can be chained.
        return services;
    }


    /// <summary>
    /// Runs the same scan as AddViewRepositories over the Entities namespace. The two namespace
    /// prefixes do not overlap, so neither scan registers the other's classes.
    /// </summary>
    internal static IServiceCollection AddEntityRepositories(
        this IServiceCollection services)
    {
        _ = services.Scan(scan =>
        {
            _ = scan.FromAssemblyOf<ItemsService>()
                .AddClasses(c => c.InNamespaces("BeasBusiness.Services.Implementations.Entities")
                    // Nested repository-helper types are not services, exclude them
                    .Where(IsRegistrableService))
                .AsImplementedInterfaces()
                .WithScopedLifetime();
        });

        return services;
    }

    /// <summary>
    /// Filters the scan candidates by dropping nested types and any Exception subclass. Without
    /// this filter, AsImplementedInterfaces would register them too; an exception class, for
    /// example, would be added under ISerializable, which Exception implements.
    /// </summary>
    private static bool IsRegistrableService(Type type) =>
        !type.IsNested && !typeof(Exception).IsAssignableFrom(type);

    internal static IServiceCollection AddSystemServices(
        this IServiceCollection services)
    {
        services.AddScoped<ICustomIconsRepository, CustomIconsService>();
        services.AddScoped<IAttachmentsRepository, AttachmentsService>();
        services.AddScoped<ISapImagesRepository, SapImagesService>();
        services.AddScoped<ISapAttachmentsRepository, SapAttachmentsService>();
        services.AddScoped<IBeasIconsRepository, BeasIconsService>();
        // Schema/metadata introspection.
        services.AddScoped<ISchemaConstraintsProvider, SchemaConstraintsProvider>();
        services.AddScoped<IMetadataService, MetadataService>();
        services.AddScoped<ISystemSettingsRepository, SystemSettingsService>();
        services.AddScoped<IBeasWebSysSetupRepository, BeasWebSysSetupService>();
        services.AddScoped<ICompanyInfoRepository, CompanyInfoService>();

        // --- Custom field module state ---------------------------------------
        // One process-wide instance, published through
        // CustomFieldModelState.Shared and registered as the singleton, so
        // every consumer observes the same reference.
        var customFieldState = new CustomFieldModelState();
        // Shared is assigned before registration, so code that reads the static and code that
        // receives the singleton hold the same object. Because an existing instance is registered
        // rather than a type, the container never creates a second one.
        CustomFieldModelState.Shared = customFieldState;
        services.AddSingleton(customFieldState);

        // --- Custom field diagnostics ---
        services.AddSingleton<CustomFieldDiagnostics>();


        // Permission Management Services
        services.AddSingleton<IPermissionRegistry, PermissionRegistry>();
        // The permission registry above is one process-wide singleton. The permission repositories
        // and the resolution service are per request scope.
        services.AddScoped<IPermissionsRepository, PermissionsService>();
        services.AddScoped<IGroupPermissionsRepository, GroupPermissionsService>();
        services.AddScoped<IUserPermissionsRepository, UserPermissionsService>();
        services.AddScoped<IPermissionResolutionService, PermissionResolutionService>();

        // SAP Users Services
        services.AddScoped<ISapUsersRepository, SapUsersService>();


        return services;
    }

    internal static IServiceCollection AddAuditServices(
        this IServiceCollection services)
    {
        // Audit Infrastructure
        services.AddSingleton<IAuditableEntityRegistry, AuditableEntityRegistry>();
        // The config cache is a singleton, so every request sees the same cached state.
        // IAuditContext is scoped and so is separate for each request.
        services.AddSingleton<IAuditConfigCache, AuditConfigCache>();
        services.AddScoped<IAuditContext, AuditContext>();
        // The interceptor is registered by concrete type and scoped, so its scoped dependencies
        // come from the same request scope.
        services.AddScoped<AuditInterceptor>();

        // Audit Repositories
        services.AddScoped<IAuditLogsRepository, AuditLogsService>();
        services.AddScoped<IAuditConfigsRepository, AuditConfigsService>();

        return services;
    }

    internal static IServiceCollection AddWebhookServices(
        this IServiceCollection services, IConfiguration config)
    {
        // Webhook Settings
        services.Configure<WebhookSettings>(config.GetSection("Webhooks"));

        // Webhook Infrastructure
        services.AddSingleton<IWebhookEntityRegistry, WebhookEntityRegistry>();
        // The interceptor and publisher are scoped per request. The sender and orchestrator below
        // are singletons so that the hosted dispatcher can hold them.
        services.AddScoped<WebhookEventInterceptor>();
        services.AddScoped<IWebhookEventPublisher, WebhookEventPublisher>();

        // Webhook Dispatcher (Background Service)
        services.AddSingleton<WebhookSender>();
        services.AddSingleton<WebhookDispatchOrchestrator>();
        services.AddHostedService<WebhookDispatcherBackgroundService>();

        // HTTP Client for Webhooks
        services.AddHttpClient("Webhook")
            .ConfigureHttpClient((serviceProvider, client) =>
            {
                // Settings are resolved inside the callback, so the timeout comes from the bound
                // Webhooks section whenever a client is created. For example, TimeoutSeconds 10
                // gives a 10-second HttpClient.Timeout. HttpClient rejects zero or negative values
                // other than infinite.
                var settings = serviceProvider.GetRequiredService<IOptions<WebhookSettings>>();
                client.Timeout = TimeSpan.FromSeconds(settings.Value.TimeoutSeconds);
            })
            .ConfigurePrimaryHttpMessageHandler(serviceProvider =>
            {
                // The factory builds this handler and then pools and rotates it. Settings are
                // therefore read when a handler is created, not on each request.
                var settings = serviceProvider.GetRequiredService<IOptions<WebhookSettings>>().Value;
                var handler = new SocketsHttpHandler
                {
                    // Defence in depth: an attacker-controlled endpoint URL
                    // could answer 302 -> http://169.254.169.254 (cloud
                    // metadata) and bypass the submit-time host check. The
                    // sender never follows redirects.
                    AllowAutoRedirect = false
                };

                // Connect-time address guard: validate and pin the address
                // actually dialled, so DNS re-resolution / TOCTOU rebinding
                // cannot reach a host URL validation rejected. Skipped when
                // the operator has opted into internal deployments.
                if (!settings.AllowPrivateNetwork)
                {
                    // Setting ConnectCallback makes SocketsHttpHandler open every new connection
                    // through the validator's callback instead of its default connect. When
                    // AllowPrivateNetwork is true, the default connect is used.
                    handler.ConnectCallback = WebhookUrlValidator.CreateGuardedConnectCallback();
                }

                return handler;
            });

        // Returns the same collection so calls can be chained.
        return services;
    }

    internal static IServiceCollection AddAnalyticsServices(
        this IServiceCollection services, IConfiguration config)
    {
        // Analytics
        services.Configure<AnalyticsSettings>(config.GetSection("Analytics"));
        services.AddScoped<IAnalyticsRepository, AnalyticsService>();
        // Both orchestrators are singletons so the two hosted services below can take them through
        // their constructors.
        services.AddSingleton<AnalyticsAggregationOrchestrator>();
        services.AddSingleton<AnalyticsSyncOrchestrator>();
        services.AddHostedService<AnalyticsDailyAggregationService>();
        services.AddHostedService<AnalyticsSyncBackgroundService>();

        // This named client has default settings, and consumers must request it by the name
        // "AnalyticsSync".
        services.AddHttpClient("AnalyticsSync");

        return services;
    }
}
