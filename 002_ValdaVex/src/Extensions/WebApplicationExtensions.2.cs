using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace ValdaVex.Extensions;

internal static partial class WebApplicationExtensions
{
    /// <summary>
    /// Only logs; nothing here changes configuration. Missing keys print "unknown" rather than
    /// failing startup.
    /// </summary>
    internal static WebApplication LogStartupDiagnostics(this WebApplication app)
    {
        var dbSection = app.Configuration.GetSection("Database");
        Log.Information("Database provider: {Provider} | Server: {Server}",
            dbSection["Provider"] ?? "unknown",
            dbSection["Server"] ?? "unknown");

        var (permitLimit, windowMinutes) = app.Configuration.GetLoginRateLimit();
        Log.Information("Login rate limit: {PermitLimit} attempts / {WindowMinutes} min",
            permitLimit, windowMinutes);

        // These are the names the default host looks for, in override order: later files win over
        // earlier ones for the same key.
        string[] configFiles =
        [
            "appsettings.json",
            $"appsettings.{app.Environment.EnvironmentName}.json",
            $"appsettings.{System.Environment.MachineName}.json"
        ];
        foreach (var file in configFiles)
        {
            // Paths resolve against the content root, so a file next to the binary but outside
            // that root shows as "not found".
            var fullPath = Path.Combine(app.Environment.ContentRootPath, file);
            Log.Information("appsettings: {File} [{Status}]", file,
                File.Exists(fullPath) ? "loaded" : "not found");
        }

        return app;
    }

    internal static WebApplication UseSecurityHeaders(this WebApplication app)
    {
        // Headers are set before next() so they are in place before the response starts; setting
        // them after the body has begun writing would throw.
        app.Use(async (context, next) =>
        {
            var headers = context.Response.Headers;
            headers["X-Content-Type-Options"] = "nosniff";
            headers["Referrer-Policy"] = "strict-origin-when-cross-origin";
            // Removing here only drops a Server value already present at this point; anything the
            // server adds later is outside this step.
            headers.Remove("Server");
            await next();
        });

        return app;
    }

    /// <summary>
    /// Only these cultures can be chosen from Accept-Language; any other request falls back to
    /// "en".
    /// </summary>
    private static readonly string[] SupportedCultures = ["de", "en", "zh", "cs", "da", "nl", "fi", "fr", "el", "hu", "it", "ja", "ko", "no", "pl", "pt", "ru", "es", "es-419", "sv", "tr", "uk", "sk", "zh-TW", "pt-BR", "he", "ar", "th"];
    /// <summary>
    /// Picks up <c>Accept-Language</c> from the request and flips the
    /// request-scoped culture before controllers and the shared
    /// validation handler run, so localized messages answer in the
    /// client's language rather than the server's.
    /// </summary>
    internal static WebApplication UseBeasRequestLocalization(this WebApplication app)
    {
        var options = new RequestLocalizationOptions()
            .SetDefaultCulture("en")
            .AddSupportedCultures(SupportedCultures)
            .AddSupportedUICultures(SupportedCultures);

        // Must be registered before controllers so the culture is already set when they and the
        // validation handler format messages.
        app.UseRequestLocalization(options);
        return app;
    }

    /// <summary>
    /// Serves the SPA bundle from <c>wwwroot</c> next to the binary, with
    /// <c>index.html</c> as the default file for directory requests.
    ///
    /// Help pages live under <c>wwwroot/help</c>. In Development, when the
    /// doc project's <c>build</c> folder exists, <c>/help</c> is served
    /// straight from that folder instead.
    /// </summary>
    internal static StaticFileOptions UseSpaAndDocs(this WebApplication app)
    {
        // The folder is created if absent so PhysicalFileProvider, which requires an existing
        // root, does not throw on a fresh deployment.
        var wwwrootPath = Path.Combine(AppContext.BaseDirectory, "wwwroot");
        Directory.CreateDirectory(wwwrootPath);
        var wwwroot = new PhysicalFileProvider(wwwrootPath);

        // Three levels up from the content root, so this resolves only when running from the
        // source tree layout.
        var helpDocsPath = Path.GetFullPath(Path.Combine(
            app.Environment.ContentRootPath, "..", "..", "..", "Beas.UserHelpManual", "build"));
        // Only in Development; in every other environment helpDocs is null and help is served from
        // wwwroot/help.
        PhysicalFileProvider? helpDocs =
            app.Environment.IsDevelopment() && Directory.Exists(helpDocsPath)
                ? new PhysicalFileProvider(helpDocsPath)
                : null;

        // A versioned help URL whose release folder is missing is redirected
        // to the same page without the release segment.
        UsePinnedHelpVersion(app, helpDocs ?? wwwroot, docsPrefix: helpDocs is null ? "help" : string.Empty);

        // Root content always comes from the running binary's own wwwroot.
        var rootOptions = ServeStaticFiles(app, wwwroot);

        // Registered after the root files so the dev help folder serves only under /help and never
        // shadows the root.
        if (helpDocs is not null)
        {
            ServeStaticFiles(app, helpDocs, requestPath: "/help");
        }

        return rootOptions;
    }

    /// <summary>
    /// Matches e.g. "/help/en/2024.05/intro" with locale "en/", release "2024.05", rest "/intro";
    /// locale and rest are optional and case is ignored.
    /// </summary>
    [GeneratedRegex(@"^/help/(?<locale>[a-z]{2}(-[a-z0-9]+)?/)?(?<release>\d{4}\.\d{2})(?<rest>/.*)?$", RegexOptions.IgnoreCase)]
    private static partial Regex PinnedHelpVersion();

    /// <summary>
    /// Redirects <c>/help/{release}/...</c> (locale optional) to <c>/help/...</c>
    /// without the release segment when that release folder does not exist
    /// in <paramref name="docs"/>.
    /// </summary>
    private static void UsePinnedHelpVersion(
        this WebApplication app,
        IFileProvider docs,
        string docsPrefix)
    {
        // Runs before the static file middleware, so a missing release redirects instead of
        // falling through to a 404.
        app.Use(async (context, next) =>
        {
            var path = context.Request.Path.Value ?? string.Empty;
            var match = PinnedHelpVersion().Match(path);

            if (match.Success)
            {
                var locale = match.Groups["locale"].Value;
                var release = match.Groups["release"].Value;

                // Empty parts are dropped so the path has no stray slashes: with wwwroot,
                // "help/en/2024.05"; with the dev folder (empty prefix) and no locale, just
                // "2024.05".
                var requestedDir = string.Join(
                    '/',
                    new[] { docsPrefix, locale.TrimEnd('/'), release }
                        .Where(s => s.Length > 0));

                if (!docs.GetDirectoryContents(requestedDir).Exists)
                {
                    var rest = match.Groups["rest"].Value.TrimStart('/');
                    // Locale keeps its trailing slash, so "/help/en/2024.05/intro?x=1" becomes
                    // "/help/en/intro?x=1"; the query string is carried over.
                    context.Response.Redirect($"/help/{locale}{rest}{context.Request.QueryString}");
                    return;
                }
            }

            await next();
        });
    }

    /// <summary>
    /// Default files must be registered before static files: it only rewrites a directory path to
    /// index.html, and static files then serves it.
    /// </summary>
    private static StaticFileOptions ServeStaticFiles(WebApplication app, IFileProvider fileProvider, string? requestPath = null)
    {
        var staticOptions = requestPath is null
            ? new StaticFileOptions { FileProvider = fileProvider }
            : new StaticFileOptions { FileProvider = fileProvider, RequestPath = requestPath };

        var defaultFilesOptions = requestPath is null
            ? new DefaultFilesOptions { FileProvider = fileProvider }
            : new DefaultFilesOptions { FileProvider = fileProvider, RequestPath = requestPath };

        app.UseDefaultFiles(defaultFilesOptions);
        app.UseStaticFiles(staticOptions);

        return staticOptions;
    }
}
