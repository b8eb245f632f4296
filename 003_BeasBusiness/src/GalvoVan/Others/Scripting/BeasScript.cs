/*
 * Provides the call-site record, a scanner for setup placeholders, and the fixed library of
 * `%name(args)` functions for a rule script engine. BeasScriptSetup.Names runs a regex over
 * template texts and returns the distinct setup names. BeasScriptFunctions.Compute sends a
 * function name to a numeric, text or date handler, depending on which name set holds it, and
 * throws for any other name. The handlers receive every argument as a string and convert it
 * through BeasScriptValues and BeasScriptDates. Most handlers return null when the argument count
 * does not fit, but those that go through Take throw when too few arguments are given.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Others.Scripting;

/// The call-site context the script engine reads.
internal sealed record BeasScriptHost(
    string? User = null,
    string? Language = null,
    ILogger? Logger = null);

/// Startup check: collects every `[&lt;Setup&gt;.x]` / `[&lt;msetup&gt;.x]` placeholder
/// named in the given templates.
internal static partial class BeasScriptSetup
{
    /// <summary>
    /// Matches "&lt;setup" or "&lt;msetup" in any case, then one separator out of dot, colon, space
    /// or equals, and captures everything up to the next comma, colon or "&gt;". For example
    /// "&lt;setup.Currency&gt;" captures "Currency".
    /// </summary>
    [GeneratedRegex(@"<m?setup[.: =]([^,>:]+)", RegexOptions.IgnoreCase)]
    private static partial Regex SetupPlaceholder();

    /// <summary>
    /// Null and empty scripts are skipped. Captured names are trimmed, names that trim to nothing
    /// are dropped, and names that differ only in case collapse to the first spelling met.
    /// </summary>
    public static IReadOnlyCollection<string> Names(IEnumerable<string?> scripts) =>
        scripts.Where(script => !string.IsNullOrEmpty(script))
            .SelectMany(script => SetupPlaceholder().Matches(script!)
                .Select(m => m.Groups[1].Value.Trim()))
            .Where(name => name.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
}

/// `%name(args,…)` — the fixed functions a rule can call. Returning null
/// means "drop the tag and everything it makes up".
internal static class BeasScriptFunctions
{
    /// <summary>
    /// Fallback date used by DateOf whenever an argument does not parse, so date functions still
    /// return a value instead of failing.
    /// </summary>
    static readonly DateTime NoDate = new(1900, 1, 1);

    /// <summary>
    /// All three sets compare ordinally, so names are case-sensitive: "MAX" is in no set and makes
    /// Compute throw.
    /// </summary>
    static readonly HashSet<string> NumericNames = new(StringComparer.Ordinal)
    {
        "max", "min", "numadd", ":add", "sub", "mul", "dif",
        "division", "mod", "prozent", "percent", "round"
    };
    static readonly HashSet<string> TextNames = new(StringComparer.Ordinal)
    {
        "mid", "left", "right", "trim", "charadd", "lower", "upper",
        "ulower", "cr2crlf", "crlf2cr", "crlf2space", "replace",
        "len", "pos", "intoken"
    };
    /// <summary>
    /// The date handlers read their dates through DateOf. Only eom and bom build a new date from
    /// the argument's year and month, and eom asks DaysInMonth for the last day, so February in
    /// leap years comes out right.
    /// </summary>
    static readonly HashSet<string> DateNames = new(StringComparer.Ordinal)
    {
        "eom", "bom", "eoy", "boy", "relativedate", "month", "day",
        "dayofweek", "add_month", "datetime"
    };

    /// <summary>
    /// No name is in two sets, so the order of the checks below never changes which handler runs.
    /// </summary>
    public static string? Compute(string name, IReadOnlyList<string> args, int scriptId)
    {
        if (NumericNames.Contains(name)) return Numeric(name, args, scriptId);
        if (TextNames.Contains(name)) return Text(name, args, scriptId);
        if (DateNames.Contains(name)) return Date(name, args, scriptId);
        // The error text carries the name with its "%" prefix and the script id of the calling
        // rule.
        throw BeasScriptErrors.Unsupported(scriptId, "%" + name);
    }

    static string? Numeric(string name, IReadOnlyList<string> args, int scriptId)
    {
        // Every argument is converted to a decimal up front, even for functions that later use
        // only some of them.
        var numbers = args.Select(BeasScriptValues.Dec).ToList();
        // max starts from zero, so a list of only negative numbers yields 0. min starts from
        // 9999999, and a result equal to that seed yields "0", so an empty list gives "0". sub and
        // mul fold from left to right: sub(10,3,2) is 5. percent needs exactly two numbers:
        // percent(1,4) is 25. mod with a zero divisor gives 0. round passes its second and third
        // numbers truncated to whole numbers.
        return name switch
        {
            "max" => BeasScriptValues.Text(numbers.Aggregate(decimal.Zero, Math.Max)),
            "min" => numbers.Aggregate(new decimal(9999999), Math.Min) == new decimal(9999999)
                ? "0"
                : BeasScriptValues.Text(numbers.Aggregate(new decimal(9999999), Math.Min)),
            "numadd" or ":add" => BeasScriptValues.Text(numbers.Sum()),
            "sub" => numbers.Count > 1 ? BeasScriptValues.Text(numbers.Skip(1).Aggregate(numbers[0], (a, b) => a - b)) : null,
            "mul" => numbers.Count > 1 ? BeasScriptValues.Text(numbers.Skip(1).Aggregate(numbers[0], (a, b) => a * b)) : null,
            "dif" => numbers.Count > 1 ? BeasScriptValues.Text(Divide(numbers)) : null,
            "division" => numbers.Count >= 2
                ? Division(numbers[0], numbers[1], args.Count >= 3 ? args[2] : "")
                : null,
            "mod" => Take(name, numbers, 2, scriptId) is [var value, var divisor, ..]
                ? BeasScriptValues.Text(divisor == decimal.Zero ? decimal.Zero : value % divisor)
                : null,
            "prozent" or "percent" => numbers.Count == 2
                ? (numbers[1] == decimal.Zero ? "0" : BeasScriptValues.Text(numbers[0] / numbers[1] * 100))
                : null,
            "round" => Take(name, numbers, 3, scriptId) is [var value, var n, var digits, ..]
                ? BeasScriptValues.Text(Precalculation.Engine.Pb.OfRound(decimal.Truncate(n), decimal.Truncate(digits), value))
                : null,
            _ => null
        };
    }

    /// <summary>
    /// mid, left, right and replace return null on a wrong count. The Take-based functions throw
    /// only when too few arguments are given and ignore any extras. right trims spaces before
    /// counting. cr2crlf first deletes every LF, then widens each CR, so "a\r\nb" stays "a\r\nb"
    /// and a lone "\n" disappears. replace with an empty search text returns the text unchanged.
    /// pos lowercases both sides, so its search ignores case.
    /// </summary>
    static string? Text(string name, IReadOnlyList<string> args, int scriptId) => name switch
    {
        "mid" when args.Count == 2 => Mid(args[0], Whole(args[1]), null),
        "mid" when args.Count == 3 => Mid(args[0], Whole(args[1]), Whole(args[2])),
        "mid" => null,
        "left" when args.Count == 2 => Left(args[0], Whole(args[1])),
        "left" => null,
        "right" when args.Count == 2 => Right(args[0].Trim(' '), Whole(args[1])),
        "right" => null,
        "trim" => Take(name, args, 1, scriptId) is [var text, ..] ? text.Trim(' ') : null,
        "charadd" => string.Concat(args),
        "lower" => Take(name, args, 1, scriptId) is [var text, ..] ? text.ToLowerInvariant() : null,
        "upper" => Take(name, args, 1, scriptId) is [var text, ..] ? text.ToUpperInvariant() : null,
        "ulower" => Take(name, args, 1, scriptId) is [var text, ..] ? Capitalize(text) : null,
        "cr2crlf" => args.Count == 0 ? "" : args[0].Replace("\n", "").Replace("\r", "\r\n"),
        "crlf2cr" => args.Count == 0 ? "" : args[0].Replace("\r\n", "\r"),
        "crlf2space" => args.Count == 0 ? "" : args[0].Replace("\r\n", " "),
        "replace" when args.Count == 3 && args[1].Length > 0 => args[0].Replace(args[1], args[2], StringComparison.Ordinal),
        "replace" when args.Count == 3 => args[0],
        "replace" => null,
        "len" => Take(name, args, 1, scriptId) is [var text, ..] ? text.Length.ToString(CultureInfo.InvariantCulture) : null,
        "pos" => Take(name, args, 2, scriptId) is [var text, var search, ..]
            ? Position(text.ToLowerInvariant(), search.ToLowerInvariant()).ToString(CultureInfo.InvariantCulture)
            : null,
        "intoken" => Take(name, args, 3, scriptId) is [var text, var start, var end, ..] ? InToken(text, start, end) : null,
        _ => null
    };

    /// <summary>
    /// eoy and boy build their text directly as "yyyy/12/31" and "yyyy/01/01". The other date
    /// results go through BeasScriptDates.Text.
    /// </summary>
    static string? Date(string name, IReadOnlyList<string> args, int scriptId) => name switch
    {
        "eom" => Take(name, args, 1, scriptId) is [var arg, ..]
            ? BeasScriptDates.Text(new DateTime(DateOf(arg).Year, DateOf(arg).Month, DateTime.DaysInMonth(DateOf(arg).Year, DateOf(arg).Month)))
            : null,
        "bom" => Take(name, args, 1, scriptId) is [var arg, ..]
            ? BeasScriptDates.Text(new DateTime(DateOf(arg).Year, DateOf(arg).Month, 1))
            : null,
        "eoy" => Take(name, args, 1, scriptId) is [var arg, ..] ? DateOf(arg).Year.ToString(CultureInfo.InvariantCulture) + "/12/31" : null,
        "boy" => Take(name, args, 1, scriptId) is [var arg, ..] ? DateOf(arg).Year.ToString(CultureInfo.InvariantCulture) + "/01/01" : null,
        "relativedate" when args.Count == 2 => BeasScriptDates.Text(DateOf(args[0]).AddDays(Whole(args[1]))),
        "relativedate" => null,
        "month" => Take(name, args, 1, scriptId) is [var arg, ..] ? DateOf(arg).Month.ToString(CultureInfo.InvariantCulture) : null,
        "day" => Take(name, args, 1, scriptId) is [var arg, ..] ? DateOf(arg).Day.ToString(CultureInfo.InvariantCulture) : null,
        "dayofweek" => Take(name, args, 1, scriptId) is [var arg, ..] ? DayOfWeek(DateOf(arg)).ToString(CultureInfo.InvariantCulture) : null,
        "add_month" => Take(name, args, 2, scriptId) is [var arg, var n, ..]
            ? BeasScriptDates.Text(DateOf(arg).AddMonths((int)Whole(n)))
            : null,
        // A time that does not parse becomes midnight.
        "datetime" => Take(name, args, 2, scriptId) is [var date, var time, ..]
            ? DateOf(date).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " +
              new DateTime(1, 1, 1).Add(BeasScriptDates.TryParseTime(time, out var span) ? span : TimeSpan.Zero).ToString("HH:mm:ss", CultureInfo.InvariantCulture)
            : null,
        _ => null
    };

    /// Monday=1…Sunday=7.
    static int DayOfWeek(DateTime date) => date.DayOfWeek == System.DayOfWeek.Sunday ? 7 : (int)date.DayOfWeek;

    /// <summary>
    /// Any text that BeasScriptDates cannot parse becomes NoDate.
    /// </summary>
    static DateTime DateOf(string text) => BeasScriptDates.TryParse(text, out var date) ? date : NoDate;

    /// The number truncated to its whole part, so 33.5 is 33.
    static long Whole(string text) => (long)decimal.Truncate(BeasScriptValues.Dec(text));

    /// <summary>
    /// Only the first character is uppercased and the rest is kept as is, so "ulower" does not
    /// lowercase the tail.
    /// </summary>
    static string Capitalize(string text) =>
        text.Length == 0 ? "" : text.Substring(0, 1).ToUpperInvariant() + text.Substring(1);

    /// <summary>
    /// Divides the first number by each later one in turn: dif(100,4,5) is 100/4/5 = 5, while
    /// dif(100,0,5) is 0.
    /// </summary>
    static decimal Divide(List<decimal> numbers)
    {
        var result = numbers[0];
        foreach (var divisor in numbers.Skip(1))
        {
            if (divisor == decimal.Zero) return decimal.Zero; // any zero step → 0
            result /= divisor;
        }
        return result;
    }

    static string Division(decimal dividend, decimal divisor, string format)
    {
        // A zero divisor gives 0 instead of throwing. A blank or whitespace-only format falls back
        // to the plain Text conversion.
        var quotient = divisor == decimal.Zero ? 0m : dividend / divisor;
        return format.Trim().Length > 0 ? BeasScriptValues.Format(quotient, format) : BeasScriptValues.Text(quotient);
    }

    /// `substr(index, length)`: both counts are whole numbers, start
    /// is 1-based, length is how many characters to take; nothing runs off
    /// the end.
    static string Mid(string text, long start, long? length) =>
        start < 1 || start > text.Length || (length is <= 0) ? ""
        : text[((int)start - 1)..((int)start - 1 + (int)Math.Min(length ?? text.Length - ((int)start - 1), text.Length - ((int)start - 1)))];

    /// <summary>
    /// A zero or negative length gives "", and a length past the end takes the whole text:
    /// Left("abc",5) is "abc".
    /// </summary>
    static string Left(string text, long length) =>
        length > 0 ? text[..(int)Math.Min(length, text.Length)] : "";

    /// <summary>
    /// Takes characters from the end and clamps the same way as Left: Right("abcdef",2) is "ef".
    /// </summary>
    static string Right(string text, long length) =>
        length > 0 ? text[^(int)Math.Min(length, text.Length)..] : "";

    /// <summary>
    /// Returns the 1-based index of the first ordinal match. IndexOf's -1 becomes 0, so 0 means not
    /// found, and an empty search text also gives 0.
    /// </summary>
    static int Position(string text, string search) =>
        search.Length == 0 ? 0 : text.IndexOf(search, StringComparison.Ordinal) + 1;

    static string InToken(string text, string start, string end)
    {
        // Finds the first start marker, then the first end marker after it, and returns the text
        // between them. For InToken("a[xy]b","[","]"): opening is 2, inner is "xy]b", closing is
        // 3, and the result is "xy". A missing start, an empty start, a missing end or an empty
        // end gives "".
        var opening = Position(text, start);
        if (opening == 0 || start.Length == 0) return "";
        var inner = text[(opening - 1 + start.Length)..];
        var closing = Position(inner, end);
        return closing == 0 ? "" : inner[..(closing - 1)];
    }

    /// Validates arity so a badly written rule fails with a tagged error.
    static IReadOnlyList<T> Take<T>(string name, IReadOnlyList<T> args, int count, int scriptId)
    {
        // Only a minimum is enforced. The same list comes back, so the callers' list patterns
        // match and any extra arguments are ignored.
        if (args.Count < count) throw BeasScriptErrors.Failed(scriptId, $"%{name}() needs {count} argument(s)");
        return args;
    }
}
