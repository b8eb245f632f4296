using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace BeasBusiness.Others.Telemetry;

/// <summary>
/// Derivation of low-cardinality OTLP log-record attributes from raw wide-event fields.
/// </summary>
public static class TelemetryLabelValues
{
    /// <summary>Used when the source carries no value, so charts still show full drop-off.</summary>
    public const string Unknown = "unknown";

    // Keeps an unbounded user-supplied or runtime-generated value from becoming an
    // unbounded number of attribute values.
    private const int MaxLength = 100;

    // Enough entropy to distinguish stacks in a single environment while keeping the
    // attribute value short.
    private const int FingerprintLength = 12;

    // Name mangling produced by async state machines, iterators, lambdas and closures.
    // Compiler-generated closure fields keep their numeric suffix (<>c__DisplayClass0_0),
    // so both digits and underscores must be stripped.
    private static readonly Regex CompilerGeneratedNumbers = new(
        @"(?<=(?:d__|b__|DisplayClass))[\d_]+",
        RegexOptions.Compiled);

    // Action segments that carry no entity: api/auth/login, api/navigation/menu.
    private static readonly HashSet<string> AreasWithActionSegment =
        new(StringComparer.OrdinalIgnoreCase) { "auth", "navigation" };

    /// <summary>
    /// Returns the base label set extended with event-specific labels.
    /// </summary>
    public static Dictionary<string, string> WithLabels(
        this IReadOnlyDictionary<string, string> labels,
        params (string Key, string Value)[] extraLabels)
    {
        // This copies the input, so the caller's base label set is never modified. An extra label
        // with an existing key overwrites it, and the last duplicate wins.
        var merged = new Dictionary<string, string>(labels);

        foreach (var (key, value) in extraLabels)
            merged[key] = value;

        return merged;
    }

    /// <summary>
    /// The business entity a controller serves: "TravelRequests" from
    /// "TravelRequests(0)/Attachments", "Files" from "Files". One series per
    /// controller, which is the granularity usage counts need.
    /// </summary>
    public static string Entity(string entityName) => Bounded(StripKey(entityName));

    /// <summary>
    /// The endpoint without its instance key: "api/Items" for "api/Items(123)",
    /// "api/TaskPriorities/GetTaskPriorities" for ".../GetTaskPriorities(12)".
    /// </summary>
    public static string ApiEndpoint(string path)
    {
        var segments = SegmentsOf(path);

        if (segments.Length == 0)
            return Unknown;

        // Non-API paths, and API paths with fewer than three segments, reduce to their first
        // segment. For example "api/Items" becomes "api".
        if (!segments[0].Equals("api", StringComparison.OrdinalIgnoreCase) || segments.Length < 3)
            return Bounded(StripKey(segments[0]));

        var endpoint = $"{segments[1]}/{StripKey(segments[2])}";

        // The area name is compared as written before StripKey, so "auth(1)" does not pick up an
        // action segment.
        if (AreasWithActionSegment.Contains(segments[2]) && segments.Length > 3)
            endpoint = $"{endpoint}/{StripKey(segments[3])}";

        return Bounded(endpoint);
    }

    /// <summary>
    /// A page's identity, preferring the client-resolved route (the only thing
    /// that includes an MVC action) and falling back to the server-side page path.
    /// </summary>
    public static string View(string? route, string? pagePath)
    {
        // A route is used only with its query and fragment dropped and its slashes trimmed. For
        // example "/orders/edit?id=5" becomes "orders/edit".
        if (!string.IsNullOrWhiteSpace(route))
            return Bounded(StripQuery(route).Trim('/'));

        var segments = SegmentsOf(pagePath);
        // A page path with no segments, such as null or "/", reports "home" rather than Unknown.
        return segments.Length > 0 ? Bounded(segments[0]) : "home";
    }

    /// <summary>
    /// The surface a client event originated from. An unrecognised value would
    /// otherwise pass straight through as a high-cardinality series.
    /// </summary>
    public static string ClientSource(string? source) =>
        Bounded(string.IsNullOrWhiteSpace(source) ? "BeasWeb" : source.Trim());

    /// <summary>
    /// A coarse browser family, never the raw user-agent string.
    /// </summary>
    public static string Browser(string? userAgent)
    {
        // "none" is distinct from "other": "none" means no user agent was sent, "other" means one
        // that was not recognised.
        if (string.IsNullOrWhiteSpace(userAgent))
            return "none";

        // Edge and Opera both claim "Chrome/", so check them first.
        if (userAgent.Contains("Edg/", StringComparison.Ordinal))
            return "edge";
        if (userAgent.Contains("OPR/", StringComparison.Ordinal))
            return "opera";
        if (userAgent.Contains("Firefox/", StringComparison.Ordinal))
            return "firefox";
        if (userAgent.Contains("Chrome/", StringComparison.Ordinal))
            return "chrome";
        // Checked last because Chrome-based agents also contain "Safari/".
        if (userAgent.Contains("Safari/", StringComparison.Ordinal))
            return "safari";

        return "other";
    }

    /// <summary>
    /// A stable identifier for one failure mode, built from the exception type and
    /// its innermost stack frame, so occurrence counts per fingerprint stay low cardinality.
    /// </summary>
    public static string Fingerprint(string exceptionType, string? stackTrace)
    {
        // With no "at " frame the signature is empty, so every trace-less exception of one type
        // shares a fingerprint.
        var signature = FirstFrame(stackTrace);

        var digest = SHA256.HashData(Encoding.UTF8.GetBytes(exceptionType + "|" + signature));
        // 12 hex characters keep 48 bits of the SHA-256 digest.
        return Convert.ToHexString(digest)[..FingerprintLength].ToLowerInvariant();
    }

    /// <summary>Collapses empty input to the shared <see cref="Unknown"/> value.</summary>
    public static string Bounded(string? value)
    {
        var text = (value ?? "").Trim();

        if (text.Length == 0)
            return Unknown;

        // A value over 100 characters is cut, so two long values with the same first 100
        // characters report as one label.
        return text.Length <= MaxLength ? text : text[..MaxLength];
    }

    private static string FirstFrame(string? stackTrace)
    {
        // The innermost frame pins down where the code actually failed.
        var firstFrame = (stackTrace ?? "")
                                  .Split('\n')
                                  .Select(line => line.Trim())
                                  .FirstOrDefault(line => line.StartsWith("at ", StringComparison.Ordinal));

        if (firstFrame is null)
            return "";

        // Keep only the frame line, not the file path/line (which pins a specific recompile).
        var locationEnd = firstFrame.IndexOf(" in ", StringComparison.Ordinal);
        // The check is > 0 rather than >= 0 because a frame starting with " in " would otherwise
        // give an empty signature. Lines are already trimmed, so this case cannot occur anyway.
        var signature = locationEnd > 0 ? firstFrame[..locationEnd] : firstFrame;

        // Strip compiler-generated numbering (MoveNext_d__12, <<report>b__0, <>c__DisplayClass4_0):
        // async/iterator/lambda/closure names carry a build-specific ordinal, so stripping it keeps
        // one logical failure in one series instead of one per recompile.
        return CompilerGeneratedNumbers.Replace(signature, "");
    }

    private static string[] SegmentsOf(string? path) =>
        StripQuery(path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);

    private static string StripQuery(string path)
    {
        var end = path.IndexOfAny(['?', '#']);
        return end < 0 ? path : path[..end];
    }

    /// <summary>
    /// "TravelRequests(0)" to "TravelRequests". Only the key is dropped.
    /// </summary>
    private static string StripKey(string? segment)
    {
        var text = segment ?? "";
        var keyStart = text.IndexOf('(');
        // Everything from the first '(' onward is dropped, so "Items(1)/Sub" becomes "Items".
        return keyStart < 0 ? text : text[..keyStart];
    }
}
