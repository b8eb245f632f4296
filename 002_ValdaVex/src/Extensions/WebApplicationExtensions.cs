using System.Text.RegularExpressions;
using ValdaVex.Infrastructure.Middlewares;
using BeasBusiness.Others.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.FileProviders;
using Serilog;

namespace ValdaVex.Extensions;

internal static partial class WebApplicationExtensions
{
	// Startup diagnostics, written to the startup log.
	internal static WebApplication LogStartupDiagnostics(this WebApplication app)
	{
		IConfigurationSection db = app.Configuration.GetSection("Database");

		Log.Information("Database provider: {Provider} | Server: {Server}", db["Provider"] ?? "unknown", db["Server"] ?? "unknown");

		(int permitLimit, int windowMinutes) = ApiServiceCollectionExtensions.GetLoginRateLimit(app.Configuration);
		Log.Information("Login rate limit: {PermitLimit} attempts / {WindowMinutes} min", permitLimit, windowMinutes);

		(int apiPermitLimit, int apiQueueLimit) = ApiServiceCollectionExtensions.GetApiConcurrencyLimit(app.Configuration);
		Log.Information("API concurrency limit per user: {PermitLimit} running, {QueueLimit} queued (0 running = off)", apiPermitLimit, apiQueueLimit);

		// Probes the base file, the environment file and the per-machine file under the content
		// root. This only reports which exist on disk; it does not change what configuration is
		// loaded.
		string[] configFiles = ["appsettings.json", $"appsettings.{app.Environment.EnvironmentName}.json", $"appsettings.{Environment.MachineName}.json"];

		foreach (string file in configFiles)
		{
			string path = Path.Combine(app.Environment.ContentRootPath, file);

			Log.Information("appsettings: {File} [{Status}]", file, File.Exists(path) ? "loaded" : "not found");
		}

		return app;
	}

	// Security headers applied to every response.
	internal static WebApplication UseSecurityHeaders(this WebApplication app)
	{
		// Origins permitted to embed the app in a frame. Empty (none configured) sets no
		// Content-Security-Policy. Entries are trimmed and lose a trailing slash.
		string[] frameAncestors = ([.. (app.Configuration.GetSection("API:FrameAncestors").Get<string[]>() ?? [])
			.Select(origin => origin.Trim().TrimEnd('/'))
			.Where(origin => origin != "")]);

		string? frameAncestorsPolicy = frameAncestors.Length > 0 ? "frame-ancestors 'self' " + string.Join(' ', frameAncestors) : null;

		app.Use(async (context, next) =>
		{
			// Headers are set before next() runs, while the response has not started and they can
			// still be changed.
			ApplySecurityHeaders(context.Request, context.Response.Headers, frameAncestorsPolicy);

			await next();
		});

		return app;
	}

	// The rate limiter, with the HANA cancellation guard placed around it when enabled.
	internal static IApplicationBuilder UseBeasRateLimiter(this IApplicationBuilder app, bool hanaCancellationGuard)
	{
		if (!hanaCancellationGuard)
		{
			return app.UseRateLimiter();
		}

		// Exposes the client disconnect token before the limiter and guards again once the
		// rest of the pipeline has finished, also when it failed.
		app.Use(async (context, next) =>
		{
			// Must run before the limiter so the disconnect token is exposed while a request waits
			// in the limiter queue.
			HanaCancellationGuardMiddleware.ExposeClientToken(context);

			try
			{
				await next(context);
			}
			finally
			{
				// Runs in finally so the guard is applied again even when a later middleware or
				// the endpoint throws.
				HanaCancellationGuardMiddleware.GuardAgain(context);
			}
		});

		// The limiter sits between the two guard middlewares. Moving it would change which
		// requests pass through the guards while queued.
		app.UseRateLimiter();

		app.Use(async (context, next) =>
		{
			// Guards again once the limiter has let the request through.
			HanaCancellationGuardMiddleware.GuardAgain(context);

			await next(context);
		});

		return app;
	}

	// Stamps the security headers onto a response's header dictionary:
	//  - no MIME sniffing (nosniff)
	//  - referrer policy
	//  - frame-ancestors CSP when origins are configured
	//  - removal of the Server header
	//  - 'max-age=0' HSTS on HTTPS requests
	internal static void ApplySecurityHeaders(HttpRequest request, IHeaderDictionary headers, string? frameAncestors = null)
	{
		headers["X-Content-Type-Options"] = "nosniff";
		headers["Referrer-Policy"] = "strict-origin-when-cross-origin";

		if (frameAncestors != null)
		{
			headers.ContentSecurityPolicy = frameAncestors;
		}

		// Removes a Server header only if it is already present when this runs.
		headers.Remove("Server");

		if (request.IsHttps)
		{
			// A max-age of 0 tells the browser to keep no HSTS policy for the host.
			headers.StrictTransportSecurity = "max-age=0";
		}
	}

	internal static WebApplication UseBeasRequestLocalization(this WebApplication app)
	{
		// Formatting culture is fixed to "en"; only the UI culture follows the request, from
		// SupportedCultures.
		RequestLocalizationOptions options = new RequestLocalizationOptions()
			.SetDefaultCulture("en")
			.AddSupportedCultures("en")
			.AddSupportedUICultures(SupportedCultures);

		app.UseRequestLocalization(options);

		return app;
	}

	// Buffers JSON bodies of POST, PUT and PATCH requests so they can be read more than once.
	internal static WebApplication UseJsonBodyBuffering(this WebApplication app)
	{
		app.Use(async (context, next) =>
		{
			HttpRequest request = context.Request;

			// Only POST, PUT and PATCH with "json" anywhere in the Content-Type qualify. A missing
			// Content-Type counts as not JSON.
			bool hasJsonBody = HttpMethods.IsPost(request.Method) || HttpMethods.IsPut(request.Method) || HttpMethods.IsPatch(request.Method)
				? request.ContentType?.Contains("json", StringComparison.OrdinalIgnoreCase) == true : false;

			if (hasJsonBody)
			{
				// Bodies up to 1048576 bytes (1 MiB) are buffered in memory; larger ones overflow
				// to a temporary file.
				request.EnableBuffering(1048576);

				// Reads the whole body into the buffer before the request is dispatched, then rewinds it.
				await request.Body.DrainAsync(context.RequestAborted);

				// Rewinds to 0 so later readers start from the first byte.
				request.Body.Position = 0;
			}

			await next(context);
		});

		return app;
	}

	internal static StaticFileOptions UseSpaAndDocs(this WebApplication app)
	{
		string directory = ServerLayout.WebDirectory;

		// Creates the web directory if it is absent, because PhysicalFileProvider needs a
		// directory that exists.
		Directory.CreateDirectory(directory);

		PhysicalFileProvider fileProvider = new(directory);

		// Help docs come from the configured help directory; in Development they fall back to the
		// help project's build output next to the source tree. Otherwise the copy under the web
		// directory is served.
		string repoRootBuildPath = Path.GetFullPath(Path.Combine(app.Environment.ContentRootPath, "..", "..", "..", "Beas.UserHelpManual", "build"));

		string? helpDirectory = ServerLayout.HelpDirectory ?? (app.Environment.IsDevelopment() ? repoRootBuildPath : null);

		PhysicalFileProvider? helpFileProvider = helpDirectory != null && Directory.Exists(helpDirectory) ? new PhysicalFileProvider(helpDirectory) : null;

		// When no separate help directory exists, help lives under "help" inside the web
		// directory, so paths take that prefix. A separate provider is rooted at the help files,
		// so the prefix is empty.
		UsePinnedHelpVersion(app, helpFileProvider ?? fileProvider, helpFileProvider == null ? "help" : string.Empty);

		UseHelpHomeForMissingPages(app, helpFileProvider ?? fileProvider, helpFileProvider == null ? "help" : string.Empty);

		// The web client is registered before the help files. Its options are what this method
		// returns.
		StaticFileOptions result = ServeStaticFiles(app, fileProvider);

		if (helpFileProvider != null)
		{
			ServeStaticFiles(app, helpFileProvider, "/help");
		}

		return result;
	}

	// /help/<locale>/<release>/... whose release folder does not exist redirects to the same
	// page without the release segment.
	private static void UsePinnedHelpVersion(this WebApplication app, IFileProvider docs, string docsPrefix)
	{
		app.Use(async (context, next) =>
		{
			Match match = PinnedHelpVersion().Match(context.Request.Path.Value ?? string.Empty);

			if (match.Success)
			{
				string locale = match.Groups["locale"].Value;
				string release = match.Groups["release"].Value;
				// Empty parts are dropped, so a URL with no locale checks "help/2024.01" rather
				// than "help//2024.01".
				string releasePath = string.Join('/', new[] { docsPrefix, locale.TrimEnd('/'), release }.Where(s => s.Length > 0));

				if (!docs.GetDirectoryContents(releasePath).Exists)
				{
					string rest = match.Groups["rest"].Value.TrimStart('/');
					// rest has its leading slash removed, and locale keeps its trailing slash. So
					// "/help/en/2024.01/a/b" becomes "/help/en/a/b", and with no locale it becomes
					// "/help/a/b".
					context.Response.Redirect($"/help/{locale}{rest}{context.Request.QueryString}");

					return;
				}
			}

			await next();
		});
	}

	private static void UseHelpHomeForMissingPages(this WebApplication app, IFileProvider docs, string docsPrefix)
	{
		// A GET for a missing help page redirects to the deepest existing locale / release home.
		app.Use(async (context, next) =>
		{
			if (HttpMethods.IsGet(context.Request.Method) && context.Request.Path.StartsWithSegments("/help", out PathString helpPath)
				&& !IsHelpAsset(helpPath.Value ?? string.Empty) && !HelpPageExists(docs, docsPrefix, helpPath.Value ?? string.Empty))
			{
				string home = HelpHome(docs, docsPrefix, helpPath.Value ?? string.Empty);
				// If even the home page is missing, the request passes on instead of redirecting,
				// which avoids a redirect loop.
				if (!HelpPageExists(docs, docsPrefix, home))
				{
					await next();

					return;
				}

				// An empty home redirects to "/help/", and a non-empty one to "/help/<home>/".
				context.Response.Redirect($"/help/{home}{(home.Length > 0 ? "/" : string.Empty)}{context.Request.QueryString}");

				return;
			}

			await next();
		});
	}

	private static bool IsHelpAsset(string page)
	{
		string[] segments = page.TrimEnd('/').Split('/');
		string fileName = segments[^1];
		// A file name with an extension counts as an asset unless it is a release name such as
		// "2024.01". Release names also contain a dot and would otherwise look like assets.
		return Path.HasExtension(fileName) && !HelpRootSegment().IsMatch(fileName);
	}

	private static bool HelpPageExists(IFileProvider docs, string docsPrefix, string page)
	{
		string path = JoinHelpPath(docsPrefix, page.Trim('/'));
		// A page exists as either "<path>/index.html" or "<path>.html".
		return docs.GetFileInfo(JoinHelpPath(path, "index.html")).Exists || docs.GetFileInfo(path + ".html").Exists;
	}

	private static string HelpHome(IFileProvider docs, string docsPrefix, string page)
	{
		// Keeps the leading locale / release segments as long as each has an existing page.
		string path = string.Empty;
		foreach (string segment in page.Split('/', StringSplitOptions.RemoveEmptyEntries))
		{
			if (!HelpRootSegment().IsMatch(segment))
			{
				// Stops at the first segment that is not a locale or release, so content segments
				// are never kept.
				break;
			}

			string candidate = JoinHelpPath(path, segment);
			if (!HelpPageExists(docs, docsPrefix, candidate))
			{
				break;
			}

			path = candidate;
		}

		return path;
	}

	private static string JoinHelpPath(string left, string right)
	{
		// Empty parts are skipped, so joining never yields a leading, trailing or doubled slash.
		return left.Length == 0 ? right : right.Length == 0 ? left : left + "/" + right;
	}

	private static StaticFileOptions ServeStaticFiles(WebApplication app, IFileProvider fileProvider, string? requestPath = null)
	{
		StaticFileOptions staticFileOptions = requestPath != null
			? new StaticFileOptions { FileProvider = fileProvider, RequestPath = requestPath }
			: new StaticFileOptions { FileProvider = fileProvider };

		DefaultFilesOptions defaultFilesOptions = requestPath != null
			? new DefaultFilesOptions { FileProvider = fileProvider, RequestPath = requestPath }
			: new DefaultFilesOptions { FileProvider = fileProvider };

		// Default files must come before static files, so a folder request is rewritten to its
		// index file before files are served.
		app.UseDefaultFiles(defaultFilesOptions);
		app.UseStaticFiles(staticFileOptions);

		return staticFileOptions;
	}

	[GeneratedRegex(@"^/help/(?<locale>[a-z]{2}(-[a-z0-9]+)?/)?(?<release>\d{4}\.\d{2})(?<rest>/.*)?$", RegexOptions.IgnoreCase)]
	private static partial Regex PinnedHelpVersion();

	[GeneratedRegex(@"^([a-z]{2}(-[a-z0-9]+)?|\d{4}\.\d{2})$", RegexOptions.IgnoreCase)]
	private static partial Regex HelpRootSegment();

	private static readonly string[] SupportedCultures =
	[
		"de",
		"en",
		"zh",
		"cs",
		"da",
		"nl",
		"fi",
		"fr",
		"el",
		"hu",
		"it",
		"ja",
		"ko",
		"no",
		"pl",
		"pt",
		"ru",
		"es",
		"es-419",
		"sv",
		"tr",
		"uk",
		"sk",
		"zh-TW",
		"pt-BR",
		"he",
		"ar",
		"th"
	];
}
