/*
 * Holds one CAFT runtime value tagged with its kind, built through the From* factories, and
 * converts it to a number, text or boolean on demand. Text values keep only their string: AsNumber
 * and AsBoolean reread Text each call, and the number path goes through TryParseNumber, which
 * accepts ',' or '.' as the decimal separator.
 */
using System.Globalization;

namespace BeasBusiness.Others.Configurator;

/// <summary>
/// The three value kinds a CAFT formula manipulates.
/// </summary>
internal enum CaftValueKind
{
    Number,
    Text,
    Boolean,
}

/// <summary>
/// A single runtime value. Values carry their kind and convert on demand.
/// </summary>
internal readonly record struct CaftValue(
    CaftValueKind Kind,
    decimal Number,
    string Text,
    bool Boolean)
{
    internal static CaftValue FromNumber(decimal value) => new(
        CaftValueKind.Number, value, value.ToString(CultureInfo.InvariantCulture), value != 0);

    /// <summary>
    /// Null text is stored as empty, and the Number and Boolean fields are never read for a Text
    /// value.
    /// </summary>
    internal static CaftValue FromText(string value) => new(
        CaftValueKind.Text, 0, value ?? string.Empty, false);

    internal static CaftValue FromBoolean(bool value) =>
        new(CaftValueKind.Boolean, value ? 1 : 0, value ? "1" : "0", value);

    internal decimal AsNumber()
    {
        if (Kind == CaftValueKind.Number)
        {
            return Number;
        }

        if (Kind == CaftValueKind.Boolean)
        {
            return Boolean ? 1 : 0;
        }

        // Text that is blank or does not parse reads as 0.
        return TryParseNumber(Text, out var parsed) ? parsed : 0;
    }

    internal string AsText() => Kind == CaftValueKind.Number
        ? Number.ToString(CultureInfo.InvariantCulture)
        : Text;

    /// <summary>
    /// Text is false when blank, "N" or "0" after trimming, in any case; " n " is false, "no" is
    /// true.
    /// </summary>
    internal bool AsBoolean() => Kind switch
    {
        CaftValueKind.Number => Number != 0,
        CaftValueKind.Boolean => Boolean,
        _ => Text.Trim().Length > 0 &&
             !string.Equals(Text.Trim(), "N", StringComparison.OrdinalIgnoreCase) &&
             !string.Equals(Text.Trim(), "0", StringComparison.OrdinalIgnoreCase),
    };

    internal static bool TryParseNumber(string? text, out decimal value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var trimmed = text.Trim();
        var comma = trimmed.LastIndexOf(',');
        var dot = trimmed.LastIndexOf('.');

        // Accept either decimal separator: SAP locales use ',' as well as '.'.
        string normalized;
        if (comma >= 0 && dot >= 0)
        {
            // With both separators present, the later one is the decimal point: "1.234,5" and
            // "1,234.5" both become "1234.5".
            normalized = comma > dot
                ? trimmed.Replace(".", string.Empty).Replace(',', '.')
                : trimmed.Replace(",", string.Empty);
        }
        else if (comma >= 0)
        {
            // A lone comma is a decimal point, so "1,234" parses as 1.234, not 1234.
            normalized = trimmed.Replace(',', '.');
        }
        else
        {
            normalized = trimmed;
        }

        // NumberStyles.Float allows a sign and an exponent but no thousands separators.
        return decimal.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}
