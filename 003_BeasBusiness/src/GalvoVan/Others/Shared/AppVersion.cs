using Microsoft.AspNetCore.Http;
using System.Reflection;

namespace BeasBusiness.Others.Shared;

/// <summary>
/// The running BeasWeb build, reported by every telemetry event so a change in
/// the tracked metrics can be attributed to a release.
/// </summary>
public static class AppVersion
{
    /// <summary>
    /// Request header carrying the client's BeasWeb build. Lets the dashboards
    /// attribute regressions to a client release.
    /// </summary>
    public const string ClientVersionHeader = "X-Beas-Client-Version";

    private const int MaxLength = 50;

    /// <summary>The version the client reported, falling back to this running build.</summary>
    public static string FromRequest(HttpContext? context)
    {
        if (context is not null)
        {
            // The first value wins when the header is sent more than once.
            var reported = context.Request.Headers[ClientVersionHeader].FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(reported))
            {
                var trimmed = reported.Trim();
                return trimmed.Length <= MaxLength ? trimmed : trimmed[..MaxLength];
            }
        }

        return Current;
    }

    /// <summary>This service binary's own version, read once at startup.</summary>
    public static string Current { get; } = ResolveCurrent();

    private static string ResolveCurrent()
    {
        // Startup assembly, then the library as a fallback: GetEntryAssembly can
        // come back null under IIS hosting or a library test run.
        var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        // The SDK stamps this with a build-metadata suffix ("+sha") that carries
        // per-build noise. Keep the leading part so the value stays a usable dimension.
        var informational = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                                     ?.InformationalVersion;

        if (!string.IsNullOrWhiteSpace(informational))
        {
            var plusIndex = informational.IndexOf('+');
            // For example "1.4.2+a1b2c3" becomes "1.4.2". A leading '+' leaves the value
            // unchanged.
            var trimmed = plusIndex > 0 ? informational[..plusIndex] : informational;
            return trimmed.Length <= MaxLength ? trimmed : trimmed[..MaxLength];
        }

        var semantic = assembly?.GetName().Version;
        return semantic is not null ? semantic.ToString() : "unknown";
    }
}
