/*
 * Converts between script text and dates. TryParse and TryParseTime read the date and time-of-day
 * parts of a value, and Text and DateTimeText write fixed invariant ISO-style forms. Format
 * renders a date through a small pattern language whose letters match case-insensitively, with
 * IsMinute deciding for each run whether an 'm' means minutes or months. IsDateFormat tests
 * whether a pattern holds any doubled date or time letter.
 */
using System;
using System.Globalization;
using System.Text;

namespace BeasBusiness.Others.Scripting
{
    internal static class BeasScriptDates
    {
        /// <summary>
        /// Tried in turn by TryParseExact with invariant culture; "2024-5-1" needs the yyyy-M-d
        /// entry, and "1.5.2024" is read day first as 1 May.
        /// </summary>
        private static readonly string[] DateFormats =
        {
            "yyyy-MM-dd", "yyyy/MM/dd", "yyyy.MM.dd", "dd.MM.yyyy", "d.M.yyyy", "yyyyMMdd", "yyyy-M-d", "yyyy/M/d"
        };

        // The server writes dates in ISO form.
        public static string Text(DateTime date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        public static string DateTimeText(DateTime value) => value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        public static bool TryParse(string text, out DateTime date)
        {
            var candidate = (text ?? string.Empty).Trim();
            // Only the part before the first space, or else the first ten characters, is parsed, so
            // "2024-05-01 13:45:00" reads as the date part alone.
            var space = candidate.IndexOf(' ');
            if (space >= 0) candidate = candidate[..space];
            else if (candidate.Length > 10) candidate = candidate[..10].Trim();

            // The candidate must match one pattern exactly; DateTimeStyles.None allows no extra
            // whitespace, which the trimming above removes.
            return DateTime.TryParseExact(candidate, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        public static bool TryParseTime(string text, out TimeSpan time)
        {
            // Only the part after the last space is read as the time of day.
            var candidate = (text ?? string.Empty).Trim();
            var space = candidate.LastIndexOf(' ');
            if (space >= 0) candidate = candidate[(space + 1)..];

            // Both "13:45:00" and "7:5" are accepted, the second as seven hours and five minutes.
            // A bare date such as "2024-05-01" has no space, so the whole text is tried as a time
            // and fails.
            return TimeSpan.TryParseExact(candidate, new[] { @"h\:m\:s", @"h\:m" }, CultureInfo.InvariantCulture, out time);
        }

        /// <summary>
        /// A limited date format: y=year, m=month, d=day, h=hour, m=minute (when next to hours or seconds),
        /// s=second, matched case-insensitively per character. Everything else is copied through.
        /// </summary>
        public static string Format(DateTime value, string pbFormat)
        {
            var result = new StringBuilder();
            var position = 0;

            // Walks the pattern in runs of the same letter, ignoring case, and turns each run into
            // one value, so "dd.MM.yyyy" on 1 May 2024 gives "01.05.2024".
            while (position < pbFormat.Length)
            {
                var token = char.ToLowerInvariant(pbFormat[position]);
                var run = 1;
                while (position + run < pbFormat.Length && char.ToLowerInvariant(pbFormat[position + run]) == token)
                {
                    run++;
                }

                var literal = pbFormat.Substring(position, run);
                // One to three y's give the last two digits ("24" for 2024), four or more give
                // four digits. For m, d, h and s, a single letter prints without padding and two
                // or more pad to two digits.
                result.Append(token switch
                {
                    'y' => (run < 4 ? value.Year % 100 : value.Year).ToString(run < 4 ? "00" : "0000", CultureInfo.InvariantCulture),
                    'm' when IsMinute(pbFormat, position, run) => value.Minute.ToString(run >= 2 ? "00" : "0", CultureInfo.InvariantCulture),
                    'm' => value.Month.ToString(run >= 2 ? "00" : "0", CultureInfo.InvariantCulture),
                    'd' => value.Day.ToString(run >= 2 ? "00" : "0", CultureInfo.InvariantCulture),
                    'h' => value.Hour.ToString(run >= 2 ? "00" : "0", CultureInfo.InvariantCulture),
                    's' => value.Second.ToString(run >= 2 ? "00" : "0", CultureInfo.InvariantCulture),
                    _ => literal
                });

                position += run;
            }

            return result.ToString();
        }

        /// <summary>
        /// Only doubled letters count, so "d.m.y" is not recognised as a date format while "dd.mm"
        /// is.
        /// </summary>
        public static bool IsDateFormat(string format)
        {
            var lower = format.ToLowerInvariant();
            return lower.Contains("yy", StringComparison.Ordinal)
                   || lower.Contains("mm", StringComparison.Ordinal)
                   || lower.Contains("dd", StringComparison.Ordinal)
                   || lower.Contains("hh", StringComparison.Ordinal);
        }

        /// <summary>
        /// In "hh:mm:ss" the "mm" follows "hh" once colons and spaces are trimmed, so it means
        /// minutes. In "dd.mm.yyyy" it sits between "dd." and ".yyyy", touches neither h nor s, and
        /// so means month.
        /// </summary>
        private static bool IsMinute(string format, int at, int run)
        {
            var before = format[..at].TrimEnd(':', ' ');
            var after = format[(at + run)..].TrimStart(':', ' ');
            return before.EndsWith('h') || before.EndsWith('H') || after.StartsWith('s') || after.StartsWith('S');
        }
    }
}
