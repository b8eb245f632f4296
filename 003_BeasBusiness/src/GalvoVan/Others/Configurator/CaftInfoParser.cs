using Microsoft.Extensions.Logging;

namespace BeasBusiness.Others.Configurator;

/// <summary>
/// Turns the raw info text of a CAFT object into <see cref="CaftAssignment"/>s.
///
/// Every line is a record of <c>=</c>-separated fields: field name, source type, source name,
/// label, column type, column length, always-ask flag, unit, choices and inline expression.
/// A <c>=</c> inside a value is written as <c>³</c>.
/// </summary>
internal static class CaftInfoParser
{
    private const char EscapedEquals = '³';

    /// <summary>
    /// Parses the whole text. Lines that do not name a field and a source type are skipped rather
    /// than reported.
    /// </summary>
    internal static IReadOnlyList<CaftAssignment> Parse(string caftInfo)
    {
        if (string.IsNullOrWhiteSpace(caftInfo))
        {
            return Array.Empty<CaftAssignment>();
        }

        List<CaftAssignment> assignments = [];
        // Splitting on '\n' and trimming '\r' reads both LF and CRLF line endings.
        foreach (string raw in caftInfo.Split('\n'))
        {
            CaftAssignment? assignment = ParseLine(raw.Trim('\r'));
            if (assignment is not null)
            {
                assignments.Add(assignment);
            }
        }

        return assignments;
    }

    private static CaftAssignment? ParseLine(string line)
    {
        if (string.IsNullOrWhiteSpace(line))
        {
            return null;
        }

        // Splitting happens before Unescape, so a '³' written for '=' inside a value never splits
        // the record.
        string[] tokens = line.Split('=');
        string field = Token(tokens, 0).Trim();
        string sourceToken = Token(tokens, 1).Trim();
        // Both the field and the source type must be present; otherwise the line is skipped.
        if (field.Length == 0 || sourceToken.Length == 0)
        {
            return null;
        }

        return new CaftAssignment
        {
            Field = QuantityAliases.Contains(field) ? "input_qty" : field,
            SourceType = sourceToken.ToUpperInvariant(),
            SourceName = Unescape(Token(tokens, 2)).Trim(),
            Label = Unescape(Token(tokens, 3)).Trim(),
            ColumnType = Token(tokens, 4).Trim(),
            ColumnLength = ParseLength(Token(tokens, 5)),
            AlwaysAsk = string.Equals(Token(tokens, 6).Trim(), "J", StringComparison.OrdinalIgnoreCase),
            Unit = Token(tokens, 7).Trim(),
            Choices = Unescape(Token(tokens, 8)).Trim(),
            InlineExpression = Unescape(Token(tokens, 9)).Trim()
        };
    }

    /// <summary>
    /// A missing trailing field reads as empty, so short lines still parse. Fields after the tenth
    /// are ignored.
    /// </summary>
    private static string Token(string[] tokens, int index) => index < tokens.Length ? tokens[index] : string.Empty;

    private static string Unescape(string token) => token.Replace(EscapedEquals, '=');

    /// <summary>
    /// Text that is not a number, or a negative length, becomes 0.
    /// </summary>
    private static int ParseLength(string token) => int.TryParse(token.Trim(), out int length) && length >= 0 ? length : 0;

    /// <summary>
    /// The two spellings of the quantity field; compared without regard to case.
    /// </summary>
    private static readonly HashSet<string> QuantityAliases = new(StringComparer.OrdinalIgnoreCase)
    {
        "menge_verbrauch",
        "menge_lager"
    };
}
