/*
 * Holds one configurator value together with its kind, and converts it to a number, text or
 * boolean on demand. Each factory method fills all three fields consistently for its kind. The As
 * methods read the field that matches the kind, and for text values they fall back to parsing
 * through TryParseNumber.
 */
using System.Globalization;

namespace BeasBusiness.Others.Configurator;

/// <summary>
/// A typed configurator value: numeric, boolean or alphanumeric.
/// </summary>
internal readonly record struct CaftValue(CaftValueKind Kind, decimal Number, string Text, bool Boolean)
{
    internal static CaftValue FromNumber(decimal value) => new(CaftValueKind.Number, value,
        value.ToString(CultureInfo.InvariantCulture), value != 0);

    internal static CaftValue FromText(string? value) => new(CaftValueKind.Text, 0, value ?? string.Empty, false);

    internal static CaftValue FromBoolean(bool value) => new(CaftValueKind.Boolean, value ? 1 : 0,
        value ? "1" : "0", value);

    internal decimal AsNumber() => Kind switch
    {
        CaftValueKind.Number => Number,
        CaftValueKind.Boolean => Boolean ? 1 : 0,
        _ => TryParseNumber(Text, out var number) ? number : 0,
    };

    internal string AsText() => Kind == CaftValueKind.Number
        ? Number.ToString(CultureInfo.InvariantCulture) : Text;

    internal bool AsBoolean() => Kind switch
    {
        CaftValueKind.Number => Number != 0,
        CaftValueKind.Boolean => Boolean,
        _ => Text.Trim().Length > 0
             && !string.Equals(Text.Trim(), "N", StringComparison.OrdinalIgnoreCase)
             && !string.Equals(Text.Trim(), "0", StringComparison.OrdinalIgnoreCase),
    };

    /// <summary>
    /// Accepts several decimal spellings: "12,5" and "1.234,56" both parse;
    /// "1,234.56" and "12.5" parse too.
    /// </summary>
    internal static bool TryParseNumber(string? text, out decimal value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(text)) return false;

        var normalized = text.Trim();
        // When both separators appear, the later one is taken as the decimal separator and the
        // other is removed as a grouping mark, so "1.234,56" and "1,234.56" both become "1234.56".
        // A lone comma becomes a dot, so "12,5" parses as 12.5.
        var comma = normalized.LastIndexOf(',');
        var dot = normalized.LastIndexOf('.');
        if (comma >= 0 && dot >= 0)
            normalized = comma > dot
                ? normalized.Replace(".", string.Empty).Replace(',', '.')
                : normalized.Replace(",", string.Empty);
        else if (comma >= 0)
            normalized = normalized.Replace(',', '.');

        return decimal.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}
