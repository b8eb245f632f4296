using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Infrastructure.Middlewares;

/// <summary>
/// CSRF defence (CWE-352) for cookie-authenticated API calls. SameSite=Strict already keeps the
/// session cookie off cross-site requests, so a state-changing request that arrives without
/// same-site navigation context and still authenticates by cookie is a cross-site attempt.
///
/// The check runs after authentication, which is what lets bearer API keys through untouched:
/// they travel in an Authorization header a browser cannot attach cross-site on its own, so a page
/// holding one would have to cause the request explicitly, which is the client's choice to make.
/// The session cookie is the opposite, it is long-lived and rides along automatically, so it is the
/// one whose authentication type has to be settled against cross-site navigation.
/// </summary>
internal sealed class CrossSiteRequestMiddleware
{
    private readonly RequestDelegate next;
    private readonly ILogger<CrossSiteRequestMiddleware> logger;

    public CrossSiteRequestMiddleware(RequestDelegate next, Microsoft.Extensions.Configuration.IConfiguration config,
        ILogger<CrossSiteRequestMiddleware> logger)
    {
        this.next = next;
        this.logger = logger;
        // Origins are normalised once at construction; changes to API:OriginsUrls take effect only
        // when the middleware is created again.
        this.allowedOrigins = CrossSiteRequestPolicy.AllowedOrigins(config.GetSection("API:OriginsUrls").Get<string[]>() ?? []);
    }

    private readonly HashSet<string> allowedOrigins;

    public async Task InvokeAsync(HttpContext context)
    {
        if (!CrossSiteRequestPolicy.IsAllowed(context.Request,
                context.User.Identity?.IsAuthenticated ?? false,
                context.User.Identity?.AuthenticationType,
                allowedOrigins))
        {
            logger.LogWarning("Cross-site {Method} {Path} from origin {Origin} refused for a cookie session.",
                context.Request.Method, context.Request.Path, context.Request.Headers.Origin.ToString());
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            return;
        }

        await next(context);
    }
}

internal static class CrossSiteRequestPolicy
{
    /// <summary>
    /// Header the frontend sends with its own XHR traffic. A cookie-session request that carries
    /// it is let through.
    /// </summary>
    public const string RequestHeader = "X-Beas-Request";

    /// <summary>
    /// Blank entries and the literal "null" origin, which sandboxed or file pages send, are never
    /// allowed, so configuring "null" cannot open the check.
    /// </summary>
    public static HashSet<string> AllowedOrigins(IEnumerable<string> configuredOrigins) =>
        new(configuredOrigins.Where(origin => !string.IsNullOrWhiteSpace(origin) && !string.Equals(origin.Trim(), "null", StringComparison.OrdinalIgnoreCase)).Select(Normalize),
            StringComparer.OrdinalIgnoreCase);

    private static string Normalize(string origin) =>
        Uri.TryCreate(origin.Trim(), UriKind.Absolute, out var uri)
            ? uri.GetLeftPart(UriPartial.Authority)
            : origin.Trim().TrimEnd('/');

    /// <param name="authenticated">Whether the request is authenticated. When true,
    /// <paramref name="authenticationType"/> tells whether it was the session cookie.</param>
    public static bool IsAllowed(HttpRequest request, bool authenticated, string? authenticationType, IReadOnlySet<string> allowedOrigins)
    {
        // Safe methods are never checked; the policy rests on GET, HEAD and OPTIONS not changing
        // state.
        if (HttpMethods.IsGet(request.Method) || HttpMethods.IsHead(request.Method) || HttpMethods.IsOptions(request.Method))
            return true;

        // A request counts as a cookie session only if cookie authentication succeeded and no
        // bearer header came along; API-key and anonymous calls always pass.
        var cookieSession = authenticated
            && string.Equals(authenticationType, "Cookies", StringComparison.Ordinal)
            && !request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase);

        // The custom header cannot be added by a plain cross-site form post, and setting it
        // cross-origin triggers a CORS preflight, so its presence alone admits the request.
        if (!cookieSession || request.Headers.ContainsKey(RequestHeader))
            return true;

        var origin = OriginOf(request);
        if (origin is null)
        {
            // With neither Origin nor a parseable Referer, Sec-Fetch-Site decides; a missing
            // header is allowed so clients that do not send fetch metadata still work, while
            // "same-site" and "cross-site" are refused.
            var fetchSite = request.Headers["Sec-Fetch-Site"].ToString();
            return fetchSite is "" or "same-origin" or "none";
        }

        // Same origin as the request's own scheme and host, or a configured origin, is allowed.
        // Behind a proxy, Scheme and Host reflect whatever forwarded-header handling has set.
        return string.Equals(origin, RequestOrigin(request), StringComparison.OrdinalIgnoreCase)
            || allowedOrigins.Contains(origin);
    }

    private static string? OriginOf(HttpRequest request)
    {
        var origin = request.Headers.Origin.ToString();
        if (origin != "")
            return Normalize(origin);

        var referer = request.Headers.Referer.ToString();
        return Uri.TryCreate(referer, UriKind.Absolute, out var uri) ? uri.GetLeftPart(UriPartial.Authority) : null;
    }

    private static string RequestOrigin(HttpRequest request) => Normalize($"{request.Scheme}://{request.Host}");
}
