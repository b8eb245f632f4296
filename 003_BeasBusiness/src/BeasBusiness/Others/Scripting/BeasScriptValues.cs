/*
 * Converts script numbers to and from text. Text writes a decimal in invariant form without
 * trailing zeros, TryNumber and Dec read text back, and Format picks one of several output styles
 * from a format name or pattern. Dec turns anything unreadable into 0 instead of failing.
 */
using System;
using System.Globalization;

namespace BeasBusiness.Others.Scripting
{
    internal static class BeasScriptValues
    {
        /// <summary>
        /// Allows up to 28 optional decimals, so 1.50m becomes "1.5" and 2m becomes "2", with no
        /// thousands separators.
        /// </summary>
        public static string Text(decimal value) => value.ToString("0.############################", CultureInfo.InvariantCulture);

        // A decimal comma is accepted when the text has no decimal point.
        public static bool TryNumber(string text, out decimal value)
        {
            text = text.Trim();
            // "1,234" alone therefore reads as 1.234. "1,234.5" keeps its comma, which
            // NumberStyles.Number accepts as a thousands separator, giving 1234.5.
            if (text.Contains(',') && !text.Contains('.'))
            {
                text = text.Replace(',', '.');
            }

            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value);
        }

        public static decimal Dec(string text) => TryNumber(text, out var value) ? value : 0m;

        /// <summary>
        /// dbnum/dbnumber/tosbonum: six decimals; num(n)/dec(n): n decimals (0..12, default 6);
        /// a format starting with '#' or '0' is a .NET pattern; anything else yields the plain text.
        /// </summary>
        public static string Format(decimal value, string format)
        {
            format = format.Trim();

            if (format.Equals("dbnum", StringComparison.OrdinalIgnoreCase)
                || format.Equals("dbnumber", StringComparison.OrdinalIgnoreCase)
                || format.Equals("tosbonum", StringComparison.OrdinalIgnoreCase))
            {
                return value.ToString("0.000000", CultureInfo.InvariantCulture);
            }

            if ((format.StartsWith("num(", StringComparison.OrdinalIgnoreCase) || format.StartsWith("dec(", StringComparison.OrdinalIgnoreCase))
                && format.EndsWith(')'))
            {
                // format[4..^1] is the text inside the parentheses: "num(2)" gives 2, "num(20)" is
                // clamped to 12, and "num()" or "dec(x)" falls back to 6.
                var decimals = int.TryParse(format[4..^1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed)
                    ? Math.Clamp(parsed, 0, 12)
                    : 6;
                // With num(2), 2.345 rounds half away from zero to 2.35 and prints with exactly
                // two decimals.
                return Math.Round(value, decimals, MidpointRounding.AwayFromZero)
                    .ToString("F" + decimals, CultureInfo.InvariantCulture);
            }

            if (format.Length > 0 && (format[0] == '#' || format[0] == '0'))
            {
                return value.ToString(format, CultureInfo.InvariantCulture);
            }

            // Any other format, including an empty one, falls back to Text.
            return Text(value);
        }
    }
}
