using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace BeasBusiness.Others.Scripting;

/// <summary>
/// A single SELECT used by a script Record: script variables become query arguments and an
/// optional `into a,b,c from` list names the result columns.
/// </summary>
internal sealed partial class BeasScriptSqlStatement
{
    /// <summary>
    /// Checked as whole words of the SQL after string literals are blanked, so these words may
    /// still appear inside quoted text.
    /// </summary>
    private static readonly string[] Forbidden =
    {
        "insert", "update", "delete", "merge", "drop", "alter", "create", "truncate", "exec", "execute", "call",
        "grant", "revoke", "deny", "declare", "set", "backup", "restore", "openrowset", "opendatasource",
        "openquery", "bulk", "shutdown", "kill", "waitfor", "dbcc", "upsert", "commit", "rollback"
    };

    /// <summary>
    /// The SQL text: a trailing `into a,b,c from` result list is removed (its names are kept in
    /// <see cref="Into"/>), and every placeholder resolved by `<paramref name="resolve"/>` is handed
    /// over as a query argument; a string literal containing one becomes a single argument.
    /// </summary>
    public static BeasScriptSqlStatement Parse(string statement, Func<string, string?> resolve)
    {
        // Trailing semicolons are removed before the check for a single statement, so "select
        // ...;" is accepted.
        string sql = statement.Trim().TrimEnd(';').Trim();
        // The "select=" form is rewritten to "select " so both spellings pass the SELECT check.
        if(sql.StartsWith("select=", StringComparison.OrdinalIgnoreCase))
            sql = "select " + sql[7..];
        if(!sql.StartsWith("select ", StringComparison.OrdinalIgnoreCase))
            throw new FormatException("only SELECT statements can run in a calculation script");
        // Braces are refused because parameters are written as {0}, {1}, ...; a brace in the
        // script text would be taken as an argument slot.
        if(sql.Contains('{') || sql.Contains('}'))
            throw new FormatException("braces are not allowed in a calculation script's SQL");

        var into = new List<string>();
        var intoMatch = IntoClause().Match(sql);
        if(intoMatch.Success)
        {
            // Each name loses a leading colon and anything after a later colon, then is
            // lower-cased; ":Price:n" becomes "price".
            into = intoMatch.Groups[1].Value.Split(',')
                .Select(t => t.Trim().TrimStart(':'))
                .Select(t => (t.Contains(':') ? t[..t.IndexOf(':')] : t).Trim().ToLowerInvariant())
                .ToList();
            // The match ends in "from", so cutting at Length - 4 keeps that keyword: "select a
            // into x from t" becomes "select a  from t".
            sql = sql[..intoMatch.Index] + " " + sql[(intoMatch.Index + intoMatch.Length - 4)..]; // keep the FROM keyword
        }

        var arguments = new List<object?>();
        var target = new StringBuilder();
        int i = 0;
        while(i < sql.Length)
        {
            char character = sql[i];
            // a quoted string: if a script variable is inside, the replaced text becomes one query argument
            if(character == '\'' || (character is 'N' or 'n') && i + 1 < sql.Length && sql[i + 1] == '\'' && (i == 0 || !char.IsLetterOrDigit(sql[i - 1])))
            {
                int start = character == '\'' ? i : i + 1;
                var literal = new StringBuilder();
                int j = start + 1;
                while(true)
                {
                    if(j >= sql.Length)
                        throw new FormatException("unterminated string in the script's SQL");
                    if(sql[j] != '\'') { literal.Append(sql[j]); j++; continue; }
                    // A doubled quote inside a literal stands for one quote and does not end it.
                    if(j + 1 < sql.Length && sql[j + 1] == '\'') { literal.Append('\''); j += 2; continue; }
                    break;
                }
                string text = literal.ToString();
                bool known = false;
                // A placeholder that resolves to null stays as written; the literal becomes a
                // parameter only if at least one placeholder resolved.
                string replaced = Placeholder().Replace(text, m => { var value = resolve(m.Groups[1].Value); known |= value is not null; return value ?? m.Value; });
                if(known)
                {
                    // emit a typed query parameter; concatenating its value into the string would
                    // change its meaning (numeric addition) and break comparisons on other types
                    target.Append('{').Append(arguments.Count.ToString(CultureInfo.InvariantCulture)).Append('}');
                    arguments.Add(replaced);
                }
                else
                    target.Append(sql, i, j - i + 1); // no script variable inside: the text passes through unchanged
                i = j + 1;
                continue;
            }
            // a placeholder starting with `<` becomes a query argument
            if(character == '<')
            {
                var placeholder = Placeholder().Match(sql, i);
                var value = placeholder.Success && placeholder.Index == i ? resolve(placeholder.Groups[1].Value) : null;
                if(value is not null)
                {
                    target.Append('{').Append(arguments.Count.ToString(CultureInfo.InvariantCulture)).Append('}');
                    // Numeric text is passed as a decimal and other text as a string; a blank
                    // value is never turned into a number.
                    arguments.Add(BeasScriptValues.TryNumber(value, out decimal n) && value.Trim().Length > 0 ? n : value);
                    i += placeholder.Length;
                    continue;
                }
            }
            target.Append(character);
            i++;
        }

        var resultSql = target.ToString();
        // Literals are blanked before the checks, so a semicolon, comment mark or forbidden word
        // inside quotes is not refused.
        string stripped = Literals().Replace(resultSql, "''");
        if(stripped.Contains(';') || stripped.Contains("--", StringComparison.Ordinal) || stripped.Contains("/*", StringComparison.Ordinal))
            throw new FormatException("a calculation script's SQL is a single statement without comments");
        foreach(Match word in Word().Matches(stripped))
        {
            var name = word.Value.ToLowerInvariant();
            // "into" is refused here because any INTO clause has already been removed above; one
            // still left would be a second clause.
            if(Forbidden.Contains(name) || name == "into")
                throw new FormatException($"'{word.Value}' is not allowed in a calculation script's SELECT");
        }
        return new BeasScriptSqlStatement
        {
            Sql = resultSql,
            Arguments = arguments.ToArray(),
            Into = into
        };
    }

    public required string Sql { get; init; }
    public required object?[] Arguments { get; init; }
    public required IReadOnlyList<string> Into { get; init; }

    [GeneratedRegex(@"\binto\s+(.+?)\s+from\b", RegexOptions.IgnoreCase | RegexOptions.Singleline)] private static partial Regex IntoClause();
    private static Regex Placeholder() => BeasScriptInterpreter.Placeholder();
    [GeneratedRegex("'(?:[^']|'')*'")] private static partial Regex Literals();
    [GeneratedRegex(@"[A-Za-z_][A-Za-z0-9_]*")] private static partial Regex Word();
}
