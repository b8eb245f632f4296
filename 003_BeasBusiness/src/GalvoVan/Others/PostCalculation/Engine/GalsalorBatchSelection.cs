/*
 * Builds a parameterized SQL query that selects work-order position keys (BELNR_ID, BELPOS_ID) for
 * a post-calculation run from the criteria stored on a PostCalculationDB definition. Build
 * collects WHERE fragments in a list, and each helper that needs a value calls a shared local
 * function that appends it to an argument list and returns a positional "{n}" placeholder, so
 * placeholder numbers follow the order in which the helpers run. A helper returns null when its
 * criterion is unset, and AddIfAny drops those. The free-text SQL filter is screened by SqlFilter
 * before it is appended, and an empty filter list raises a BusinessRuleException instead of
 * selecting every position.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using BeasBusiness.Models.PostCalculation;
using BeasBusiness.Others.Exceptions;

namespace BeasBusiness.Others.PostCalculation.Engine;


internal static partial class GalsalorBatchSelection
{
    /// <summary>
    /// Values of CloseDateArea that CloseWindow turns into a rolling window ending today; any other
    /// positive value uses CloseDateFrom and CloseDateTo.
    /// </summary>
    private const int Today = 2;
    private const int LastDay = 3;
    private const int LastSevenDays = 4;
    private const int LastFourteenDays = 5;
    private const int LastThirtyDays = 6;

    /// <summary>
    /// Compares exactly, without trimming; Build trims the mode first, and for any other mode keeps
    /// only positions whose STUFE is 0 or null.
    /// </summary>
    public static bool SelectsSubassemblies(string mode) => mode == "1" || mode == "D";

    public static (string Sql, object[] Parameters) Build(PostCalculationDB definition, DateTime now)
    {
        List<string> filters = [];
        List<object> args = [];
        // The placeholder number is the value's index in args, so the first call yields "{0}" and
        // the next "{1}". Repeating a value, as case "B" does with atDate, adds it again under a
        // new number.
        string arg(object? value)
        {
            args.Add(value!);
            return "{" + (args.Count - 1).ToString(CultureInfo.InvariantCulture) + "}";
        }

        // Both bounds must be positive; with only one set, or with a null, no document range is
        // applied.
        if (definition.DocEntryFrom is > 0)
            if (definition.DocEntryTo is > 0)
                filters.Add($"\"BEAS_FTPOS\".\"BELNR_ID\" BETWEEN {arg(definition.DocEntryFrom)} AND {arg(definition.DocEntryTo)}");

        // A null, blank or unknown flag adds no completion filter.
        switch ((definition.CompletionFlag ?? "").Trim())
        {
            case "J":
                filters.Add("COALESCE(\"BEAS_FTPOS\".\"ABGKZ\", 'N') = 'J'");
                break;
            case "N":
                filters.Add("COALESCE(\"BEAS_FTPOS\".\"ABGKZ\", 'N') = 'N'");
                break;
            case "B":
                // Case "B" keeps positions still open on atDate: open ones dated on or before it,
                // and completed ones dated on or before it whose completion date is on or after
                // it. A completed position with no completion date is treated as completed today.
                DateTime atDate = (definition.CompletionDate ?? now).Date;
                filters.Add("((COALESCE(\"BEAS_FTPOS\".\"ABGKZ\", 'N') = 'N' AND \"BEAS_FTHAUPT\".\"BELDAT\" <= " + arg(atDate) + ") OR " +
                    "(COALESCE(\"BEAS_FTPOS\".\"ABGKZ\", 'N') = 'J' AND \"BEAS_FTHAUPT\".\"BELDAT\" <= " + arg(atDate) + " AND "
                    + "COALESCE(\"BEAS_FTPOS\".\"ABGKZ_DATE\", " + arg(now.Date) + ") >= " + arg(atDate) + "))");
                break;
        }

        // Each bound works alone, giving an open-ended ordinal string range on the item code.
        if (!string.IsNullOrWhiteSpace(definition.ItemCodeFrom))
            filters.Add($"\"BEAS_FTPOS\".\"ItemCode\" >= {arg(definition.ItemCodeFrom)}");
        if (!string.IsNullOrWhiteSpace(definition.ItemCodeTo))
            filters.Add($"\"BEAS_FTPOS\".\"ItemCode\" <= {arg(definition.ItemCodeTo)}");
        AddIfAny(filters, ItemProperties(definition.ItemProperty));
        AddIfAny(filters, InList("\"OITM\".\"ItmsGrpCod\"", definition.ItemGroup, arg));
        if (!SelectsSubassemblies((definition.CalculationMode ?? "").Trim()))
            filters.Add("COALESCE(\"BEAS_FTPOS\".\"STUFE\", 0) = 0");
        AddIfAny(filters, CloseWindow(definition, now, arg));
        AddIfAny(filters, InList("\"OITM\".\"U_gruppe\"", definition.MaterialGroup, arg));
        AddIfAny(filters, InList("COALESCE(\"BEAS_FTPOS\".\"Project\", \"BEAS_FTHAUPT\".\"Project\", '')", definition.Project, arg));
        AddIfAny(filters, InList("\"BEAS_FTHAUPT\".\"TYP\"", definition.WorkOrderType, arg));
        AddIfAny(filters, Movements(definition, arg));

        // Appended last and wrapped in parentheses, so an OR inside the user's filter stays within
        // its own term of the AND chain.
        string? codeFilter = SqlFilter(definition);
        if (codeFilter != null)
            filters.Add(codeFilter);

        if (filters.Count == 0)
            throw new BusinessRuleException("POST_CALC_FILTER_EMPTY", "SYSTEM.MESSAGES.ERRORS.POST_CALC_FILTER_EMPTY",
                $"The filter of post-calculation {definition.Id} is empty. Set at least one selection criterion before calculating.")
            { Params = new Dictionary<string, object?>() { ["key"] = definition.Id }, MessageParams = new Dictionary<string, object?>() { ["key"] = definition.Id } };

        string sql = "SELECT \"BEAS_FTPOS\".\"BELNR_ID\", \"BEAS_FTPOS\".\"BELPOS_ID\" "
            + "FROM \"BEAS_FTPOS\" INNER JOIN \"BEAS_FTHAUPT\" ON \"BEAS_FTHAUPT\".\"BELNR_ID\" = \"BEAS_FTPOS\".\"BELNR_ID\" "
            + "INNER JOIN \"OITM\" ON \"OITM\".\"ItemCode\" = \"BEAS_FTPOS\".\"ItemCode\" "
            + "WHERE " + string.Join(" AND ", filters)
            + " ORDER BY \"BEAS_FTPOS\".\"BELNR_ID\", \"BEAS_FTPOS\".\"BELPOS_ID\"";
        // Parameters[n] is the value for placeholder "{n}" in the SQL, so the two must be used
        // together.
        return (sql, args.ToArray());
    }

    private static string? SqlFilter(PostCalculationDB definition)
    {
        string filter = (definition.FilterString ?? "").Trim();
        // A leading "and " is dropped in any case, so "AND x = 1" becomes "x = 1".
        if (filter.StartsWith("and ", StringComparison.OrdinalIgnoreCase))
            filter = filter[4..].Trim();
        if (filter == "")
            return null;

        // Quoted literals are blanked only for the checks, so a semicolon, keyword or parenthesis
        // inside quoted text does not cause rejection; the unmodified filter is what is returned.
        string code = StringLiteral().Replace(filter, "''");
        if (code.Contains(';') || code.Contains("--") || code.Contains("/*") || ForbiddenKeyword().IsMatch(code) || !ParenthesesBalance(code))
            throw new BusinessRuleException("POST_CALC_SQL_FILTER_REJECTED", "SYSTEM.MESSAGES.ERRORS.POST_CALC_SQL_FILTER_REJECTED",
                $"The SQL filter of post-calculation {definition.Id} is not a plain condition (it contains a statement separator, a comment, "
                + "a data-changing keyword or unbalanced parentheses).")
            { Params = new Dictionary<string, object?>() { ["key"] = definition.Id }, MessageParams = new Dictionary<string, object?>() { ["key"] = definition.Id } };

        return $"({filter})";
    }

    /// <summary>
    /// Keywords match only as whole words: a preceding word character, dot or double quote, or a
    /// following word character or double quote, prevents a match, so UpdateDate or "delete" pass.
    /// </summary>
    [GeneratedRegex(@"(?<![\w\.""])(insert|update|delete|merge|union|intersect|except|minus|exec|execute|drop|alter|create|truncate|grant|revoke|call|into|waitfor|openrowset|openquery|opendatasource|bulk|" +
        @"shutdown|backup|restore|dbcc|declare|kill|reconfigure|use|go|xp_\w*|sp_\w*|fn_\w*)(?![\w""])", RegexOptions.IgnoreCase)]
    private static partial Regex ForbiddenKeyword();

    /// <summary>
    /// Matches one single-quoted literal, treating doubled quotes as part of it, so 'it''s' is a
    /// single match.
    /// </summary>
    [GeneratedRegex(@"'(?:[^']|'')*'")]
    private static partial Regex StringLiteral();

    /// <summary>
    /// Fails as soon as a ')' has no open partner, so ")(" is rejected even though the counts are
    /// equal.
    /// </summary>
    private static bool ParenthesesBalance(string code)
    {
        int depth = 0;
        foreach (char current in code)
        {
            if (current == '(')
                depth++;
            else if (current == ')' && --depth < 0)
                return false;
        }
        return depth == 0;
    }

    private static void AddIfAny(List<string> filters, string? filter)
    {
        if (filter != null)
            filters.Add(filter);
    }

    // 1.x maps index character I to OITM.QryGroup<n>; an 'O' prefix combines the groups with OR instead of AND
    private static string? ItemProperties(string? value)
    {
        string code = (value ?? "").Trim();
        if (code.Length < 2)
            return null;
        string separator = code[0] == 'O' ? " OR " : " AND ";
        List<string> terms = [];
        // The first character only selects the combiner, so "AYNY" gives QryGroup1 and QryGroup3
        // joined with AND. Characters past index 64 are ignored.
        for (int index = 1; index < code.Length && index <= 64; index++)
        {
            if (code[index] == 'Y')
                terms.Add("\"OITM\".\"QryGroup" + index.ToString(CultureInfo.InvariantCulture) + "\" = 'Y'");
        }
        return terms.Count == 0 ? null : "(" + string.Join(separator, terms) + ")";
    }

    private static string? InList(string column, string? value, Func<object?, string> arg)
    {
        string code = (value ?? "").Trim();
        if (code == "")
            return null;
        // Without a leading quote the whole trimmed text is one value; "'A','B'" instead splits on
        // commas into two parameters, giving IN ({0}, {1}).
        if (!code.StartsWith('\''))
            return $"{column} = {arg(code)}";
        IEnumerable<string> values = code.Split(',').Select(v => arg(v.Trim().Trim('\'')));
        return $"{column} IN ({string.Join(", ", values)})";
    }

    // 1.x BasicCalculator.CheckClosed: with a close-date area set, only operations closed inside the resulting date range qualify
    private static string? CloseWindow(PostCalculationDB definition, DateTime now, Func<object?, string> arg)
    {
        int area = definition.CloseDateArea ?? 0;
        // Zero, negative or null means no close-date filter.
        if (area <= 0)
            return null;
        (DateTime from, DateTime to) = area switch
        {
            Today => (now.Date, EndOfDay(now)),
            LastDay => (now.Date.AddDays(-1), EndOfDay(now)),
            LastSevenDays => (now.Date.AddDays(-7), EndOfDay(now)),
            LastFourteenDays => (now.Date.AddDays(-14), EndOfDay(now)),
            LastThirtyDays => (now.Date.AddDays(-30), EndOfDay(now)),
            _ => ((definition.CloseDateFrom ?? now).Date, EndOfDay(definition.CloseDateTo ?? now)),
        };
        return "\"BEAS_FTPOS\".\"ABGKZ_DATE\" IS NOT NULL AND COALESCE(\"BEAS_FTPOS\".\"ABGKZ\", 'N') = 'J' "
            + "AND \"BEAS_FTPOS\".\"ABGKZ_DATE\" BETWEEN " + arg(from) + " AND " + arg(to);
    }

    // 1.x ProductionOrderSearch.FinishedData: a work order qualifies when it has time receipts in the change date range (HasFtarbzeit) or material issue, goods
    // receipt, or purchase documents booked in that range (InventoryProcessings)
    private static string? Movements(PostCalculationDB definition, Func<object?, string> arg)
    {
        // Either bound alone enables the filter, and a missing bound is replaced by a fixed
        // far-past or far-future date.
        if (definition.ChangeDateFrom == null && definition.ChangeDateTo == null)
            return null;
        string from = arg(definition.ChangeDateFrom ?? new DateTime(1900, 1, 1));
        string to = arg(EndOfDay(definition.ChangeDateTo ?? new DateTime(2055, 12, 21)));
        // The same two placeholders are reused in all four subqueries, so only two arguments are
        // added. Time receipts with a nonzero CANCEL are not counted.
        return $"((SELECT COUNT(*) FROM \"BEAS_ARBZEIT\" WHERE \"BEAS_ARBZEIT\".\"BELNR_ID\" = \"BEAS_FTHAUPT\".\"BELNR_ID\" "
            + $"AND \"ANFZEIT\" BETWEEN {from} AND {to} AND COALESCE(\"BEAS_ARBZEIT\".\"CANCEL\", 0) = 0) > 0 "
            + $"OR (SELECT COUNT(*) FROM \"IGE1\" WHERE \"IGE1\".\"U_belnrid\" = \"BEAS_FTHAUPT\".\"BELNR_ID\" AND \"IGE1\".\"DocDate\" BETWEEN {from} AND {to}) > 0 "
            + $"OR (SELECT COUNT(*) FROM \"IGN1\" WHERE \"IGN1\".\"U_belnrid\" = \"BEAS_FTHAUPT\".\"BELNR_ID\" AND \"IGN1\".\"DocDate\" BETWEEN {from} AND {to}) > 0 "
            + $"OR (SELECT COUNT(*) FROM \"PCH1\" WHERE \"PCH1\".\"U_belnrid\" = \"BEAS_FTHAUPT\".\"BELNR_ID\" AND \"PCH1\".\"DocDate\" BETWEEN {from} AND {to}) > 0)";
    }

    /// <summary>
    /// Returns 23:59:00 of the same day, which is used as the inclusive upper bound of BETWEEN.
    /// </summary>
    private static DateTime EndOfDay(DateTime day) => day.Date.AddHours(23).AddMinutes(59);
}
