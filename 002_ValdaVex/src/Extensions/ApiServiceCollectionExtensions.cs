/*
 * Registers the API host's services through extension methods on IServiceCollection, each reading
 * its settings from IConfiguration and, where behaviour differs, from the web host environment.
 * Options binding, infrastructure, named HttpClients for the Sap and legacy integrations, cookie
 * authentication, OpenAPI, CORS and rate limiting each have their own method, and every method
 * returns the collection so startup can chain them. The data protection cleanup runs immediately
 * during registration, and its result is kept in a static property for later reading. The login
 * and API concurrency limits come from two small readers that callers can also use to get the
 * effective values.
 */
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Threading.RateLimiting;
using BeasBusiness.Data;
using BeasBusiness.Models.Auth;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Others.Mrp;
using BeasBusiness.Models.LegacyApi;
using BeasBusiness.Models.Session;
using BeasBusiness.Others.Shared.Sap;
using ValdaVex.Infrastructure.Authentication;
using ValdaVex.Infrastructure.Errors;
using ValdaVex.Infrastructure.Localization;
using ValdaVex.Infrastructure.OpenApi;
using ValdaVex.Infrastructure.RateLimiting;
using ValdaVex.Workers;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Shared.Translation;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Others.Webhooks;

namespace ValdaVex.Extensions;

internal static class ApiServiceCollectionExtensions
{
    // Se usa como Retry-After cuando una request es rechazada sin un
    // RetryAfterMetadata en el lease (ej. la cola del limiter se llenó).
    private const int ApiConcurrencyRetryAfterSeconds = 5;

    // Claves del key ring de DataProtection eliminadas al arrancar (sólo Windows)
    // porque no se pueden desproteger en este servidor.
    internal static IReadOnlyList<string> RemovedDataProtectionKeys { get; private set; } = Array.Empty<string>();

    /// <summary>
    /// Binds each settings type to its section so it can be injected as IOptions. SapB1IamSettings
    /// reads the nested "Authentication:SapB1Iam" section while SessionSettings binds the parent
    /// "Authentication" section. "API:BeasLegacyApi" is also read directly by
    /// AddLegacyApiIntegration for its VerifySSL switch.
    /// </summary>
    internal static IServiceCollection AddBeasOptions(
        this IServiceCollection services, IConfiguration config)
    {
        services.Configure<BeasDbOptions>(config.GetSection("Database"));
        services.Configure<AuthSettings>(config.GetSection("ExternalAuth"));
        services.Configure<SessionSettings>(config.GetSection("Authentication"));
        services.Configure<SapB1IamSettings>(config.GetSection("Authentication:SapB1Iam"));
        services.Configure<LegacyApiSettings>(config.GetSection("API:BeasLegacyApi"));

        return services;
    }

    internal static IServiceCollection AddBeasInfrastructure(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        services.AddSingleton<IStringLocalizerFactory, JsonStringLocalizerFactory>();
        services.AddTransient(typeof(IStringLocalizer<>), typeof(StringLocalizer<>));
        services.AddSingleton<ApiErrorMessages>();
        services.AddSingleton<ExceptionClassifier>();

        // Chequeo preventivo (Windows): drop de las entradas de DPAPI que no se pueden desproteger
        // en este servidor.
        if (OperatingSystem.IsWindows())
        {
            // Runs during registration, before AddDataProtection, so keys this machine cannot
            // unprotect are removed from the directory before the key ring is loaded from it. On
            // other systems RemovedDataProtectionKeys stays empty.
            RemovedDataProtectionKeys = UnprotectedKeyRemoval.RemoveUnprotectedKeys(ServerLayout.KeysDirectory);
        }

        // Keys are persisted in ServerLayout.KeysDirectory under a fixed application name.
        // Payloads protected with them, such as the session cookie, stay readable across restarts
        // only while both the directory and the name stay the same.
        var dataProtectionBuilder = services.AddDataProtection()
            .PersistKeysToFileSystem(new DirectoryInfo(ServerLayout.KeysDirectory))
            .SetApplicationName("BeasWeb");

        // La protección con DPAPI sólo está disponible en Windows.
        if (OperatingSystem.IsWindows())
        {
            dataProtectionBuilder.ProtectKeysWithDpapi();
        }

        // Both contexts are registered without an options action, so their provider and connection
        // are not chosen here. With the default lifetime, each request scope gets its own
        // instances.
        services.AddDbContext<BeasDbContext>();
        services.AddDbContext<SapDbContext>();
        services.AddScoped<TenantProvider>();

        return services;
    }

    internal static IServiceCollection AddSapIntegration(
        this IServiceCollection services, IConfiguration config)
    {
        // The handler factories below capture this section and read VerifySSL each time a primary
        // handler is built, not once at startup.
        var apiSettings = config.GetSection("API");

        services.AddHttpClient("SapSL", client =>
        {
            // SapSLUrl:BaseUrl es la base del Service Layer (ej. https://host:50000/).
            string baseUrl = apiSettings["SapSLUrl:BaseUrl"]!;
            if (!baseUrl.EndsWith('/')) baseUrl += "/";
            client.BaseAddress = new Uri(baseUrl);
        }).ConfigurePrimaryHttpMessageHandler(() =>
        {
            // El certificado del servidor se valida salvo que el operador setee
            // 'SapSLUrl:VerifySSL' a false.
            bool verifySSL = apiSettings.GetValue("SapSLUrl:VerifySSL", true);
            // With UseCookies off, the handler neither stores nor sends cookies by itself. Any
            // cookie has to be put on each request by the caller, and response cookies are not
            // shared through the pooled handler.
            return new HttpClientHandler
            {
                // CookieContainer no se usa.
                UseCookies = false,
                ServerCertificateCustomValidationCallback = verifySSL
                    ? null
                    : (_, _, _, _) => true
            };
        });

        // Cliente para el SLD; la dirección base la resuelve SldClient.ResolveBaseAddress
        // a partir de SapSLUrl:SldUrl y SapSLUrl:BaseUrl.
        services.AddHttpClient("SapSLD", client =>
        {
            client.BaseAddress = SldClient.ResolveBaseAddress(
                apiSettings["SapSLUrl:SldUrl"]!,
                apiSettings["SapSLUrl:BaseUrl"]!);
            // Caps each request at 20 seconds instead of HttpClient's default of 100 seconds.
            client.Timeout = TimeSpan.FromSeconds(20);
        }).ConfigurePrimaryHttpMessageHandler(() =>
        {
            // Uses the same VerifySSL switch as the SapSL client. RemoveAllLoggers keeps this
            // client's requests out of the HttpClientFactory logging.
            bool verifySSL = apiSettings.GetValue("SapSLUrl:VerifySSL", true);
            return new HttpClientHandler
            {
                UseCookies = false,
                ServerCertificateCustomValidationCallback = verifySSL
                    ? null
                    : (_, _, _, _) => true
            };
        })
        .RemoveAllLoggers();

        // La validación del certificado la define SapB1IamSettings.
        services.AddHttpClient("SapB1Iam", client =>
        {
            // The handler factory resolves SapB1IamSettings from the container each time a handler
            // is built. The certificate callback therefore follows the bound options and not the
            // "API" section.
            client.Timeout = TimeSpan.FromSeconds(20);
        }).ConfigurePrimaryHttpMessageHandler(serviceProvider => new HttpClientHandler
        {
            UseCookies = false,
            ServerCertificateCustomValidationCallback = serviceProvider
                .GetRequiredService<IOptions<SapB1IamSettings>>()
                .Value
                .CertificateValidationCallback()
        })
        .RemoveAllLoggers();

        // AddBeasCookieAuthentication calls this as well; AddMemoryCache registers the cache only
        // once.
        services.AddMemoryCache();
        services.AddScoped<ISldClient, SldClient>();
        // The "OAuth" client keeps the defaults: no base address, no timeout change and no custom
        // handler.
        services.AddHttpClient("OAuth");
        // The concrete client is registered on its own so it can be wrapped. Anyone asking for
        // ISapServiceLayerClient gets WebhookPublishingSapClient around the same scoped
        // SapServiceLayerClient. GetRequiredService throws at resolution if the webhook registry
        // or publisher is not registered.
        services.AddScoped<SapServiceLayerClient>();
        services.AddScoped<ISapServiceLayerClient>(sp =>
            new WebhookPublishingSapClient(
                sp.GetRequiredService<SapServiceLayerClient>(),
                sp.GetRequiredService<IWebhookEntityRegistry>(),
                sp.GetRequiredService<IWebhookEventPublisher>(),
                sp.GetRequiredService<ILogger<WebhookPublishingSapClient>>()));
        // Receives the wrapped client, so its Sap calls go through WebhookPublishingSapClient; it
        // also gets the scoped provider itself.
        services.AddScoped<ISapItemPriceService>(sp =>
            new SapItemPriceService(
                sp.GetRequiredService<ISapServiceLayerClient>(), sp,
                sp.GetRequiredService<ILogger<SapItemPriceService>>()));
        services.AddScoped<IDesktopDictionaryProvider, DesktopDictionaryProvider>();

        return services;
    }

    internal static IServiceCollection AddLegacyApiIntegration(
        this IServiceCollection services, IConfiguration config)
    {
        var apiSettings = config.GetSection("API");

        // The connection store, process manager and follow-ups are singletons, so their state
        // outlives any request. LegacyApiClient is created per request scope.
        services.AddSingleton<LegacyApiConnectionStore>();
        services.AddSingleton<LegacyApiProcessManager>();
        services.AddScoped<ILegacyApiClient, LegacyApiClient>();
        services.AddSingleton<ILegacyApiFollowUps, BackgroundLegacyApiFollowUps>();
        services.AddHostedService<LegacyApiLifecycleService>();
        // Overridable for tests to avoid spawning mrpRun without reaching into DI.
        services.AddSingleton<IMrpRunProcessStarter, SystemMrpRunProcessStarter>();
        services.AddScoped<IMrpRunCredentialsResolver, MrpRunCredentialsResolver>();
        services.AddScoped<IMrpRunLauncher, MrpRunLauncher>();
        // TryAdd keeps a single TimeProvider even though AddBeasCookieAuthentication registers it
        // too. A provider registered earlier, for example by a test, wins.
        services.TryAddSingleton(TimeProvider.System);

        // The legacy service may use a self-signed certificate; certificate
        // validation is on by default and operators can turn it off by setting
        // 'API:BeasLegacyApi:VerifySSL' to false.
        Func<HttpMessageHandler> createLegacyApiHandler = () =>
        {
            // Reads "API:BeasLegacyApi:VerifySSL", defaulting to true. Unlike the Sap handlers,
            // UseCookies keeps its default here.
            bool verifySSL = apiSettings.GetValue("BeasLegacyApi:VerifySSL", true);
            return new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = verifySSL
                    ? null
                    : (_, _, _, _) => true
            };
        };

        // Both legacy clients share the handler factory, but each named client gets its own
        // handler instances. This client keeps its request logging.
        services.AddHttpClient("LegacyApiInternal")
            .ConfigurePrimaryHttpMessageHandler(createLegacyApiHandler);

        // Probe client for the UI's "test URL" path. The URL here is user input,
        // so the client's requests are not logged.
        services.AddHttpClient("LegacyApiProbe")
            .ConfigurePrimaryHttpMessageHandler(createLegacyApiHandler)
            .RemoveAllLoggers();

        return services;
    }

    internal static IServiceCollection AddBeasCookieAuthentication(
        this IServiceCollection services, IConfiguration config, IWebHostEnvironment environment)
    {
        var authenticationSettings = config.GetSection("Authentication");

        // Registered here as well so this method does not depend on AddSapIntegration.
        services.AddMemoryCache();
        services.AddSingleton<SessionRevocationCheck>();
        services.TryAddSingleton(TimeProvider.System);
        services.AddSingleton<AutoLoginBrowserBinding>();
        // The cookie scheme becomes the default, so authentication, challenge and forbid all use
        // the options below.
        services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
        .AddCookie(options =>
        {
            options.Cookie.Name = "BeasSession";
            options.Cookie.HttpOnly = true;
            // Development allows the cookie over plain HTTP with Lax. Other environments require
            // HTTPS and use SameSite=None, which browsers accept only on Secure cookies and which
            // lets the cookie travel on cross-site requests from the origins allowed in
            // AddBeasCors.
            if (environment.IsDevelopment())
            {
                options.Cookie.SecurePolicy = CookieSecurePolicy.None;
                options.Cookie.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Lax;
            }
            else
            {
                options.Cookie.SecurePolicy = CookieSecurePolicy.Always;
                options.Cookie.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.None;
            }
            // Defaults to 30 days. With sliding expiration the ticket is reissued once more than
            // half the window has passed. For example, with 30 days, a request on day 16 extends
            // the session to 30 days from that moment.
            int sessionExpirationDays = authenticationSettings.GetValue("SessionExpirationDays", 30);
            options.ExpireTimeSpan = TimeSpan.FromDays(sessionExpirationDays);
            options.SlidingExpiration = true;
            // ChunkingCookieManager splits a large ticket across several cookies; it is passed as
            // the inner manager of HeaderOrCookieManager.
            options.CookieManager = new HeaderOrCookieManager(new ChunkingCookieManager());

            // Instead of the default redirect to a login page, the client receives a 401 ApiError
            // with the localized invalid-session text. The 403 handler below does the same for
            // access denied.
            options.Events.OnRedirectToLogin = context =>
                ApiErrorWriter.WriteAsync(
                    context.HttpContext,
                    new ApiError(
                        StatusCodes.Status401Unauthorized,
                        "Unauthenticated",
                        ApiErrorMessages.For(context.HttpContext)
                            .Text("SYSTEM.MESSAGES.ERRORS.INVALID_SESSION")));
            options.Events.OnRedirectToAccessDenied = context =>
                ApiErrorWriter.WriteAsync(
                    context.HttpContext,
                    new ApiError(
                        StatusCodes.Status403Forbidden,
                        "Forbidden",
                        ApiErrorMessages.For(context.HttpContext)
                            .Text("SYSTEM.MESSAGES.ERRORS.FORBIDDEN")));
            // Runs whenever a cookie is validated. The singleton SessionRevocationCheck is
            // resolved from the request's services and decides whether the principal stays valid.
            options.Events.OnValidatePrincipal = context =>
                context.HttpContext.RequestServices
                    .GetRequiredService<SessionRevocationCheck>()
                    .ValidatePrincipalAsync(context);
            // After sign-in, copies the new session cookie's value from the outgoing Set-Cookie
            // headers into HttpContext.Items["BeasSession"], where later code in the same request
            // can read it.
            options.Events.OnSignedIn = context =>
            {
                var cookieName = context.Options.Cookie.Name!;
                foreach (var setCookie in context.Response.Headers.SetCookie)
                {
                    // Matching on the name plus "=" keeps cookies that merely start with the same
                    // name from matching. A null entry yields null, which fails the "!= true" test
                    // and is skipped.
                    if (setCookie?.StartsWith($"{cookieName}=") != true) continue;
                    var eq = setCookie.IndexOf('=');
                    // The ';' search starts at '='. For "BeasSession=abc; path=/" the stored value
                    // is "abc"; for "BeasSession=abc" with no attributes, semi is -1 and
                    // everything after '=' is taken.
                    var semi = setCookie.IndexOf(';', eq);
                    context.HttpContext.Items["BeasSession"] =
                        semi != -1 ? setCookie.Substring(eq + 1, semi - eq - 1)
                                   : setCookie.Substring(eq + 1);
                    // Only the first matching header is used.
                    break;
                }
                return Task.CompletedTask;
            };
        });

        return services;
    }

    internal static IServiceCollection AddBeasOpenApi(
        this IServiceCollection services, IWebHostEnvironment environment)
    {
        services.AddEndpointsApiExplorer();
        services.AddOpenApi(options =>
        {
            // RENRIZADocumentTransformer is added only outside development. It is registered after
            // APIDocumentTransformer, so it runs on the document that transformer produced.
            options.AddDocumentTransformer<APIDocumentTransformer>();
            
            if (!environment.IsDevelopment())
                options.AddDocumentTransformer<RENRIZADocumentTransformer>();
        });

        return services;
    }

    internal static IServiceCollection AddBeasCors(
        this IServiceCollection services, IConfiguration config)
    {
        // A missing section gives an empty array, so WhiteListCORS then allows no origin.
        string[] urlsFrontEnd = config.GetSection("API:OriginsUrls").Get<string[]>()
            ?? Array.Empty<string>();

        // An entry "null" in any casing is taken out of the credentialed list and only switches on
        // OpaqueOriginCORS. For example, an https origin plus "null" gives WhiteListCORS with just
        // the https origin, and the opaque policy is also added.
        bool allowOpaqueOrigin = urlsFrontEnd.Contains("null", StringComparer.OrdinalIgnoreCase);
        string[] frontEndUrls = urlsFrontEnd
            .Where(origin => !string.Equals(origin, "null", StringComparison.OrdinalIgnoreCase))
            .ToArray();

        services.AddCors(options =>
        {
            options.AddPolicy("WhiteListCORS", policy =>
            {
                // El SPA y el API viven en orígenes distintos; las cookies de sesión
                // deben viajar cross-origin aun cuando el cliente use credentials=include.
                // Con credenciales no se admite un origen comodín: los orígenes se
                // enumeran en la configuración (API:OriginsUrls).
                policy.WithOrigins(frontEndUrls)
                      .AllowAnyHeader()
                      .AllowAnyMethod()
                      .AllowCredentials()
                      .WithExposedHeaders(
                          HeaderNames.ETag,
                          HeaderNames.ContentDisposition);
            });

            // Las requests desde iframes sandbox llegan como Origin: null. Ese origen
            // sólo se admite si está listado explícitamente, y sin credenciales.
            if (allowOpaqueOrigin)
            {
                options.AddPolicy("OpaqueOriginCORS", policy =>
                {
                    policy.WithOrigins("null")
                          .AllowAnyHeader()
                          .AllowAnyMethod()
                          .WithExposedHeaders(
                              HeaderNames.ETag,
                              HeaderNames.ContentDisposition);
                });
            }
        });

        // Replaces the framework's default policy provider. Which named policy applies to a
        // request is then decided by BeasCorsPolicyProvider, created fresh on each resolution.
        services.Replace(ServiceDescriptor.Transient<ICorsPolicyProvider, BeasCorsPolicyProvider>());

        return services;
    }

    // Throttle para el endpoint de login: limita los intentos de fuerza bruta sobre el
    // password. El límite es por IP de origen. El límite general de concurrencia protege
    // el proceso, no un origen.
    internal static IServiceCollection AddBeasRateLimiting(
        this IServiceCollection services, IConfiguration config)
    {
        (int permitLimit, int windowMinutes) = GetLoginRateLimit(config);
        (int apiPermitLimit, int apiQueueLimit) = GetApiConcurrencyLimit(config);

        services.AddRateLimiter(options =>
        {
            options.RejectionStatusCode = StatusCodes.Status429TooManyRequests;
            // Si el lease no trae RetryAfterMetadata se usa la constante.
            options.OnRejected = async (context, _) =>
            {
                // Rounds the lease's retry hint up to whole seconds, with a minimum of 1. For
                // example, 2.3 s gives 3 and 0.2 s gives 1. A lease with no hint gives
                // ApiConcurrencyRetryAfterSeconds (5).
                int retryAfterSeconds = context.Lease.TryGetMetadata(MetadataName.RetryAfter, out TimeSpan retryAfter)
                    ? Math.Max(1, (int)Math.Ceiling(retryAfter.TotalSeconds))
                    : ApiConcurrencyRetryAfterSeconds;
                // Invariant culture keeps the header value plain ASCII digits.
                context.HttpContext.Response.Headers.RetryAfter = retryAfterSeconds.ToString(CultureInfo.InvariantCulture);
                await ApiErrorWriter.WriteAsync(
                    context.HttpContext, RateLimitedError.Create(context.HttpContext, retryAfterSeconds));
            };

            // Límite global de concurrencia; un PermitLimit de 0 o menos lo desactiva.
            if (apiPermitLimit > 0)
            {
                // The global limiter applies to every request, in addition to any named policy
                // such as "login".
                options.GlobalLimiter = ApiConcurrencyLimiter.Create(apiPermitLimit, apiQueueLimit);
            }

            // Applies only to endpoints that opt into the "login" policy. Each remote IP gets its
            // own fixed window, and requests without a remote address share the "unknown"
            // partition. With the defaults, the sixth-minute rule is 500 attempts per IP per
            // 5-minute window; QueueLimit 0 rejects the 501st immediately with 429.
            options.AddPolicy("login", httpContext =>
                RateLimitPartition.GetFixedWindowLimiter(
                    partitionKey: httpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown",
                    factory: _ => new FixedWindowRateLimiterOptions
                    {
                        // Ajustables vía `RateLimiting:Login` en la configuración.
                        PermitLimit = permitLimit,
                        Window = TimeSpan.FromMinutes(windowMinutes),
                        QueueLimit = 0
                    }));
        });

        return services;
    }

    /// <summary>
    /// Defaults to 500 attempts per 5 minutes and applies no clamping. A value that cannot convert
    /// to int makes GetValue throw.
    /// </summary>
    internal static (int PermitLimit, int WindowMinutes) GetLoginRateLimit(this IConfiguration config)
    {
        var section = config.GetSection("RateLimiting:Login");
        return (
            section.GetValue("PermitLimit", 500),
            section.GetValue("WindowMinutes", 5));
    }

    /// <summary>
    /// PermitLimit (default 24) is left as configured, and AddBeasRateLimiting treats 0 or less as
    /// disabled. QueueLimit (default 100) is clamped at zero, so a configured -3 becomes 0.
    /// </summary>
    internal static (int PermitLimit, int QueueLimit) GetApiConcurrencyLimit(this IConfiguration config)
    {
        var section = config.GetSection("RateLimiting:Api");
        return (
            section.GetValue("PermitLimit", 24),
            Math.Max(0, section.GetValue("QueueLimit", 100)));
    }
}
