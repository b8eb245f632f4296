using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Http;

namespace BeasBusiness.Others.Shared;

/// <summary>
/// The client application version, best-effort, from the HTTP request.
/// A client may send its own app version in <see cref="ClientVersionHeader"/>.
///
/// When no header was sent, <see cref="FromRequest"/> falls back to
/// <see cref="Current"/>, the version of the running host's own build.
/// </summary>
public static class AppVersion
{
    /// <summary>
    /// Client app version request header.
    /// </summary>
    public const string ClientVersionHeader = "X-Beas-Client-Version";

    // Keep <= 50 chars: the persisted column is `nvarchar(50)`.
    private const int MaxLength = 50;

    /// <summary>
    /// Client version for a request: its trimmed <c>X-Beas-Client-Version</c>
    /// header (capped to <see cref="MaxLength"/>), else <see cref="Current"/>.
    /// Null-safe; never throws.
    /// </summary>
    public static string FromRequest(HttpContext? context)
    {
        if (context is not null)
        {
            var header = context.Request.Headers[ClientVersionHeader].FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(header))
            {
                var trimmed = header.Trim();
                // Cut to 50 characters so the stored value always fits its column.
                return trimmed.Length <= MaxLength ? trimmed : trimmed.Substring(0, MaxLength);
            }
        }
        return Current;
    }

    /// <summary>
    /// Resolves the running app version once (InformationalVersion,
    /// trimmed at '+', else the assembly version).
    /// </summary>
    private static string ResolveCurrent()
    {
        // The entry assembly is the app/host; fall back to this one.
        var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        // Kept as a guard, so every path returns a non-null string.
        if (assembly is null) return "unknown";

        var informational = assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;

        if (!string.IsNullOrWhiteSpace(informational))
        {
            // Strip build metadata: "1.2.0+abc123" -> "1.2.0".
            var plusIndex = informational.IndexOf('+');
            // A '+' at position 0 is not treated as a separator, and the whole string is kept.
            var version = plusIndex > 0 ? informational.Substring(0, plusIndex) : informational;
            return version.Length <= MaxLength ? version : version.Substring(0, MaxLength);
        }

        var fallback = assembly.GetName().Version;
        // The assembly version is not capped, unlike the informational version.
        return fallback is not null ? fallback.ToString() : "unknown";
    }

    /// <summary>The resolved app version, computed once.</summary>
    public static string Current { get; } = ResolveCurrent();
}
