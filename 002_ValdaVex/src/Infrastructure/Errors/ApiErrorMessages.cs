using System.Globalization;
using Microsoft.Extensions.Localization;

namespace ValdaVex.Infrastructure.Errors;

/// <summary>Localizes error messages: culture-aware lookup plus a <c>{{ name }}</c> parameter substitution.</summary>
internal sealed class ApiErrorMessages(IStringLocalizer<ValdaVex.Infrastructure.Localization.SharedMessages> localizer)
{
    /// <summary>The localizer for the current request; a standalone one when there is no request context.</summary>
    public static ApiErrorMessages For(HttpContext? context) =>
        context?.RequestServices?.GetService<ApiErrorMessages>() ?? Standalone;

    public string Text(string key, IReadOnlyDictionary<string, object?>? parameters = null)
    {
        // A missing key yields the key itself as text, since the localizer returns the name when
        // no resource is found.
        var text = localizer[key].Value;
        if (parameters is null)
            return text;
        // Placeholders are matched exactly as "{{name}}" with no inner spaces; e.g. {"max": 5}
        // turns "at most {{max}}" into "at most 5". A null value replaces the placeholder with an
        // empty string.
        foreach (var (name, value) in parameters)
            text = text.Replace("{{" + name + "}}", Convert.ToString(value, CultureInfo.InvariantCulture), StringComparison.Ordinal);
        return text;
    }

    /// <summary>
    /// Used outside a request, where no service provider exists to resolve the registered instance.
    /// </summary>
    private static readonly ApiErrorMessages Standalone = new(new StringLocalizer<ValdaVex.Infrastructure.Localization.SharedMessages>(
        new ValdaVex.Infrastructure.Localization.JsonStringLocalizerFactory()));
}
