/*
 * Builds one culture-to-messages catalogue from every embedded resource named
 * Messages.<culture>.json, flattening nested JSON objects into dotted keys. The factory builds the
 * catalogue once, in its parameterless constructor, and hands the same JsonStringLocalizer to
 * every Create call, so every caller shares it. A lookup walks the current UI culture up its
 * parent chain, then tries the "en" catalogue, and finally returns the key itself flagged as not
 * found.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Extensions.Localization;

namespace ValdaVex.Infrastructure.Localization;

/// <summary>
/// Serves messages from the JSON catalogues embedded in the assembly, one catalogue per culture.
/// </summary>
internal sealed class JsonStringLocalizer : IStringLocalizer
{
    /// <summary>
    /// Outer keys are culture names taken from resource names, compared ignoring case when built by
    /// LoadEmbeddedCatalog. Inner keys are flattened message keys, compared ordinally.
    /// </summary>
    private readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> catalog;

    // Culture whose catalogue backs any key missing from the requested culture.
    public const string SourceCulture = "en";

    public JsonStringLocalizer(IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> catalog)
    {
        this.catalog = catalog;
    }

    public LocalizedString this[string name]
    {
        get
        {
            var value = Find(name, CultureInfo.CurrentUICulture);
            // A missing key comes back as the key text itself with ResourceNotFound set, so
            // callers always get a non-null value.
            return new LocalizedString(name, value ?? name, resourceNotFound: value is null);
        }
    }

    public LocalizedString this[string name, params object[] arguments]
    {
        get
        {
            var value = Find(name, CultureInfo.CurrentUICulture);
            var format = value ?? name;

            // The message is looked up in the UI culture but formatted with CurrentCulture. When
            // the key is missing, the key itself is used as the format string.
            return new LocalizedString(name, string.Format(CultureInfo.CurrentCulture, format, arguments), resourceNotFound: value is null);
        }
    }

    public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
    {
        // Only keys of the source catalogue are listed, and includeParentCultures is not
        // consulted. Each value goes through the indexer, so it resolves in the current UI culture
        // where that culture has the key.
        var keys = catalog.TryGetValue(SourceCulture, out var english) ? english.Keys : Array.Empty<string>();

        foreach (var key in keys)
        {
            yield return this[key];
        }
    }

    private string? Find(string name, CultureInfo culture)
    {
        // A regional culture falls back to its language, then to the source language. Without
        // this, a client sending Accept-Language: es-ES or fr-FR would get every message back in
        // English even with a complete Spanish or French catalogue behind it.
        for (var current = culture; !ReferenceEquals(current, CultureInfo.InvariantCulture); current = current.Parent)
        {
            // Example: for es-MX the loop tries "es-MX", then "es", then stops at the invariant
            // culture. A culture missing from the catalogue is skipped, not treated as a miss.
            if (catalog.TryGetValue(current.Name, out var messages) && messages.TryGetValue(name, out var value))
            {
                return value;
            }
        }

        // This runs only when no culture in the chain has the key. Null here makes both indexers
        // report the key as not found.
        return catalog.TryGetValue(SourceCulture, out var english) && english.TryGetValue(name, out var fallback)
            ? fallback
            : null;
    }
}

internal sealed class JsonStringLocalizerFactory : IStringLocalizerFactory
{
    private const string ResourcePrefix = "Messages.";
    private const string ResourceSuffix = ".json";

    private readonly IStringLocalizer localizer;

    public JsonStringLocalizerFactory()
        : this(LoadEmbeddedCatalog(typeof(JsonStringLocalizerFactory).Assembly))
    {
    }

    internal JsonStringLocalizerFactory(IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> catalog)
    {
        localizer = new JsonStringLocalizer(catalog);
    }

    public IStringLocalizer Create(Type resourceSource) => localizer;

    public IStringLocalizer Create(string baseName, string location) => localizer;

    internal static IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> LoadEmbeddedCatalog(Assembly assembly)
    {
        var cultures = new Dictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        foreach (var resource in assembly.GetManifestResourceNames())
        {
            if (!resource.StartsWith(ResourcePrefix, StringComparison.Ordinal) ||
                !resource.EndsWith(ResourceSuffix, StringComparison.Ordinal))
            {
                continue;
            }

            // Example: "Messages.es-ES.json" yields culture "es-ES". The prefix and suffix are
            // matched ordinally against the full manifest name. A later resource whose culture
            // differs only in case replaces the earlier one.
            var culture = resource[ResourcePrefix.Length..^ResourceSuffix.Length];
            using var stream = assembly.GetManifestResourceStream(resource)!;
            using var document = JsonDocument.Parse(stream);

            var messages = new Dictionary<string, string>(StringComparer.Ordinal);
            Flatten(document.RootElement, prefix: "", messages);

            cultures[culture] = messages;
        }

        return cultures;
    }

    // The catalogue is nested (LOGIN.ERRORS.REQUIRED), the localizer is not. Keys are flattened
    // with a dot separator.
    private static void Flatten(JsonElement element, string prefix, Dictionary<string, string> messages)
    {
        foreach (var property in element.EnumerateObject())
        {
            // Example: {"A":{"B":"x"}} yields the key "A.B" with value "x".
            var key = prefix.Length == 0 ? property.Name : $"{prefix}.{property.Name}";

            if (property.Value.ValueKind == JsonValueKind.Object)
            {
                Flatten(property.Value, key, messages);
            }
            else
            {
                // A JSON null leaf is stored as an empty string.
                messages[key] = property.Value.GetString() ?? "";
            }
        }
    }
}

public class SharedMessages { }
