/*
 * Rewrites the SQL text of each intercepted Entity Framework Core command on the reader, non-query
 * and scalar paths, sync and async, just before it runs. It also appends the SQL and error message
 * of failed commands to a log file for each day. FixCommand passes CommandText and the parameters
 * through FixSql; when a new string comes back, it stores it and removes any parameter whose
 * placeholder the rewrite consumed, such as a bool inlined as 'J' or 'N'. FixSql is a fixed
 * pipeline of regex and hand-written scanners, each gated by a cheap substring test, and its order
 * matters. The scanners share helpers for matching parentheses, CASE/END pairs, quoted runs and
 * whole keywords, and no field holds per-command state.
 */
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace BeasBusiness.Others.Shared.Hana;

public class HanaCommandInterceptor : DbCommandInterceptor
{
    /// <summary>
    /// All six executing hooks share one shape: the command is changed in place first, then the
    /// unchanged interception result goes to the base class, so execution proceeds with the
    /// rewritten text and nothing is suppressed or replaced.
    /// </summary>
    public override InterceptionResult<DbDataReader> ReaderExecuting(
        DbCommand command,
        CommandEventData eventData,
        InterceptionResult<DbDataReader> result)
    {
        FixCommand(command);
        return base.ReaderExecuting(command, eventData, result);
    }

    /// <summary>
    /// The async variants rewrite synchronously; FixCommand performs no I/O, so there is nothing to
    /// await before delegating.
    /// </summary>
    public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(
        DbCommand command,
        CommandEventData eventData,
        InterceptionResult<DbDataReader> result,
        CancellationToken cancellationToken = default)
    {
        FixCommand(command);
        return base.ReaderExecutingAsync(command, eventData, result, cancellationToken);
    }

    public override InterceptionResult<int> NonQueryExecuting(
        DbCommand command,
        CommandEventData eventData,
        InterceptionResult<int> result)
    {
        FixCommand(command);
        return base.NonQueryExecuting(command, eventData, result);
    }

    public override ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(
        DbCommand command,
        CommandEventData eventData,
        InterceptionResult<int> result,
        CancellationToken cancellationToken = default)
    {
        FixCommand(command);
        return base.NonQueryExecutingAsync(command, eventData, result, cancellationToken);
    }

    public override InterceptionResult<object> ScalarExecuting(
        DbCommand command,
        CommandEventData eventData,
        InterceptionResult<object> result)
    {
        FixCommand(command);
        return base.ScalarExecuting(command, eventData, result);
    }

    public override ValueTask<InterceptionResult<object>> ScalarExecutingAsync(
        DbCommand command,
        CommandEventData eventData,
        InterceptionResult<object> result,
        CancellationToken cancellationToken = default)
    {
        FixCommand(command);
        return base.ScalarExecutingAsync(command, eventData, result, cancellationToken);
    }

    /// <summary>
    /// The failure hooks log CommandText as it stands when the command fails, which already holds
    /// any rewrite made by the executing hooks, then defer to the base class so error handling is
    /// unchanged.
    /// </summary>
    public override void CommandFailed(DbCommand command, CommandErrorEventData eventData)
    {
        LogFailedSql(command.CommandText, eventData.Exception.Message);
        base.CommandFailed(command, eventData);
    }

    public override Task CommandFailedAsync(
        DbCommand command,
        CommandErrorEventData eventData,
        CancellationToken cancellationToken = default)
    {
        LogFailedSql(command.CommandText, eventData.Exception.Message);
        return base.CommandFailedAsync(command, eventData, cancellationToken);
    }

    /// <summary>
    /// Each failure becomes one entry in a file named by the local date in yyyyMMdd form, so every
    /// local day gets its own file; the entry is a timestamped header line, an SQL line, an ERROR
    /// line and an 80-dash separator. CreateDirectory does nothing when the directory already
    /// exists.
    /// </summary>
    private static void LogFailedSql(string sql, string error)
    {
        // A failure in directory creation or in the append loses that entry without any trace.
        try
        {
            var logDir = ServerLayout.LogsDirectory;
            Directory.CreateDirectory(logDir);
            var logFile = Path.Combine(logDir, $"BeasWebServer_{DateTime.Now:yyyyMMdd}.log");
            var entry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [HANA-SQL-ERROR]\n" +
                        $"SQL: {sql}\n" +
                        $"ERROR: {error}\n" +
                        $"{"".PadRight(80, '-')}\n";
            File.AppendAllText(logFile, entry);
        }
        catch
        {
            // Logging must never break a request
        }
    }

    /// <summary>
    /// Matches CASE WHEN x IS NULL THEN NULL ELSE LOCATE(a, :p) END &gt; 0, where the WHEN
    /// condition holds no nested CASE and stays on one line, since . excludes newlines here. The p
    /// balancing group pushes each leading '(' and pops one per trailing ')', and (?(p)(?!)) fails
    /// while any remain, so wrapping parentheses are consumed only in matched pairs. Group 1 is the
    /// first LOCATE argument, allowing one level of inner parentheses; group 2 is the named
    /// placeholder.
    /// </summary>
    private static readonly Regex CaseLocateAfterEnd = new(
        @"(?<p>\()*CASE\s+WHEN\s+(?:(?!\bCASE\b).)+?\s+IS\s+NULL\s+THEN\s+NULL\s+ELSE\s+LOCATE\(((?:[^(),]+|\([^()]*\))+),\s*(:\w+)\)\s*END\s*>\s*0(?<-p>\))*(?(p)(?!))",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Same shape, but the &gt; 0 test sits inside the ELSE branch before END; the next pattern is
    /// the = 1 variant. All three collapse to a bare LOCATE comparison without the NULL guard.
    /// </summary>
    private static readonly Regex CaseLocateInsideCase = new(
        @"CASE\s+WHEN\s+(?:(?!\bCASE\b).)+?\s+IS\s+NULL\s+THEN\s+NULL\s+ELSE\s+LOCATE\(((?:[^(),]+|\([^()]*\))+),\s*(:\w+)\)\s*>\s*0\s*END",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex CaseLocateEqualsInsideCase = new(
        @"CASE\s+WHEN\s+(?:(?!\bCASE\b).)+?\s+IS\s+NULL\s+THEN\s+NULL\s+ELSE\s+LOCATE\(((?:[^(),]+|\([^()]*\))+),\s*(:\w+)\)\s*=\s*1\s*END",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// The first argument stops at the first comma and the second at the first ')', so arguments
    /// containing commas or calls do not match.
    /// </summary>
    private static readonly Regex CharIndexPattern = new(
        @"CHARINDEX\(([^,]+),\s*([^)]+)\)\s*>\s*0",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// The embedded form 1 AS X FROM DUMMY WHERE EXISTS, which FixSql reduces to plain EXISTS after
    /// the top-level form has had its chance.
    /// </summary>
    private static readonly Regex BrokenExistsPattern = new(
        @"\b1\s+AS\s+X\s+FROM\s+DUMMY\s+WHERE\s+EXISTS\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

    /// <summary>
    /// Applied to the text before an opening parenthesis. RightToLeft with $ finds EXISTS,
    /// optionally with the DUMMY prefix, only when it ends that text apart from whitespace, so the
    /// match index marks where an unwrapped group must start to take the EXISTS along.
    /// </summary>
    private static readonly Regex ExistsBeforeGroupPattern = new(
        @"(?:\b1\s+AS\s+X\s+FROM\s+DUMMY\s+WHERE\s+)?\bEXISTS\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.RightToLeft);

    /// <summary>
    /// Anchored at the very start of the command, with leading whitespace captured in group 1; the
    /// last character of the match is the opening parenthesis of the EXISTS argument.
    /// </summary>
    private static readonly Regex TopLevelAnyExistsPattern = new(
        @"^(\s*)SELECT\s+1\s+AS\s+X\s+FROM\s+DUMMY\s+WHERE\s+EXISTS\s*\(",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// A quoted identifier compared with = to TRUE or FALSE; group 1 keeps the identifier and
    /// operator so only the literal is swapped.
    /// </summary>
    private static readonly Regex ColEqBoolLiteralPattern = new(
        @"(""[^""]+""\s*=\s*)(TRUE|FALSE)\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// A projected comparison: optional quoted or bare qualifier, quoted column, a comparison
    /// operator or IS [NOT] NULL, an optional named placeholder, then AS and a quoted alias in
    /// group 2. For "T"."A" = :p0 AS "X", group 1 is "T"."A" = :p0.
    /// </summary>
    private static readonly Regex BareBoolProjectionPattern = new(
        @"((?:(?:""[^""]+""|\w+)\.)?""[^""]+""\s*(?:=|<>|IS\s+NULL|IS\s+NOT\s+NULL|<|>|<=|>=)\s*(?::\w+)?)\s+AS\s+(""[^""]+"")",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Trailing AS alias, quoted or bare, at the end of a select-list item; WrapBooleanItem uses it
    /// to split the alias from the expression.
    /// </summary>
    private static readonly Regex TrailingAliasPattern = new(
        @"\s+AS\s+(?:""[^""]+""|\w+)\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// A select-list modifier that must stay ahead of the first item; the match includes the single
    /// whitespace character after it.
    /// </summary>
    private static readonly Regex SelectListModifierPattern = new(
        @"^\s*(?:DISTINCT|ALL|TOP\s*\(\s*\d+\s*\)|TOP\s+\d+)\s",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// CASE … END IS [NOT] NULL AS "alias"; the CASE part stops at its first END, so a CASE holding
    /// a nested CASE is not matched.
    /// </summary>
    private static readonly Regex CaseEndIsNullProjectionPattern = new(
        @"(CASE\b(?:(?!\bEND\b)[\s\S])*\bEND)\s+(IS\s+(?:NOT\s+)?NULL)\s+AS\s+(""[^""]+"")",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// A quoted alias directly after a closing parenthesis, anchored at the start of the remaining
    /// text.
    /// </summary>
    private static readonly Regex AliasSuffixPattern = new(
        @"^\s+AS\s+(""[^""]+"")",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// EXISTS or NOT EXISTS up to its opening parenthesis, which is always the last character of
    /// the match.
    /// </summary>
    private static readonly Regex ExistsHeadPattern = new(
        @"\b(?:NOT\s+)?EXISTS\s*\(",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Tells whether a parenthesized group is followed by the next select-list item or by FROM,
    /// that is, whether it is a whole unaliased item.
    /// </summary>
    private static readonly Regex SelectListBoundaryPattern = new(
        @"^\s*(?:,|FROM\b)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex IsNullKeywordPattern = new(
        @"\bIS\s+(?:NOT\s+)?NULL\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// A group beginning with SELECT is a subquery or derived table and is not wrapped as a
    /// predicate.
    /// </summary>
    private static readonly Regex DerivedTableStartPattern = new(
        @"^\s*SELECT\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// The only CASE tail accepted for unwrapping: THEN TRUE ELSE FALSE with nothing else before
    /// END.
    /// </summary>
    private static readonly Regex BooleanCaseTailPattern = new(
        @"^THEN\s+TRUE\s+ELSE\s+FALSE\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// These names are joined into LobOrderColumnPattern during type initialization; static
    /// initializers run in textual order, so this array must stay declared before that field or
    /// string.Join would receive null.
    /// </summary>
    private static readonly string[] HanaLobOrderColumns = { "SPERRGRUND", "BEZ" };

    /// <summary>
    /// Built from HanaLobOrderColumns; it matches an optional table prefix, quoted or not, e.g. "T"."BEZ"
    /// or T."BEZ", or the bare "SPERRGRUND".
    /// </summary>
    private static readonly Regex LobOrderColumnPattern = new(
        string.Concat(@"((?:""\w+""|\w+)\.)?""(", string.Join("|", HanaLobOrderColumns), @")"""),
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// The \1 backreference requires the same quoted column in the select list and in the
    /// comparison with CURRENT_IDENTITY_VALUE().
    /// </summary>
    private static readonly Regex IdentityReadBackPattern = new(
        @"SELECT\s+(""[^""]+"")\s+FROM\s+""[^""]+""\s+WHERE\s+1\s*=\s*1\s+AND\s+\1\s*=\s*CURRENT_IDENTITY_VALUE\(\)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Named placeholders such as :p0, with the bare name in group 1; matching is case-sensitive,
    /// like the ordinal set built from it.
    /// </summary>
    private static readonly Regex PlaceholderPattern = new(
        @":(\w+)",
        RegexOptions.Compiled);

    /// <summary>
    /// A closing parenthesis compared with = or &lt;&gt; to a named placeholder; group 1 is the
    /// operator and group 2 the bare name.
    /// </summary>
    private static readonly Regex PredicateParameterComparisonPattern = new(
        @"\)\s*(=|<>)\s*:(\w+)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Same shape for the TRUE and FALSE literals, with the literal in group 2.
    /// </summary>
    private static readonly Regex PredicateBoolLiteralComparisonPattern = new(
        @"\)\s*(=|<>)\s*(TRUE|FALSE)\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Keywords that end an ORDER BY clause; FindOrderByClauseEnd accepts a match only when it
    /// starts exactly at the word being examined.
    /// </summary>
    private static readonly Regex OrderByClauseTerminator = new(
        @"\b(LIMIT|OFFSET|FETCH|FOR|UNION|EXCEPT|INTERSECT|WITH)\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Words that make an expression a predicate when they occur as whole keywords outside
    /// parentheses, quotes and CASE.
    /// </summary>
    private static readonly string[] PredicateKeywords = { "IS", "AND", "OR", "NOT", "LIKE", "IN", "BETWEEN", "EXISTS" };

    /// <summary>
    /// The parameter sequence is lazy, so FixSql reads the live collection each time it enumerates
    /// it; names reach FixSql exactly as stored on each DbParameter.
    /// </summary>
    private static void FixCommand(DbCommand command)
    {
        var sql = command.CommandText;
        if (string.IsNullOrEmpty(sql))
        {
            return;
        }

        var parameters = command.Parameters
            .Cast<DbParameter>()
            .Select(p => (p.ParameterName, p.Value!));
        var fixedSql = FixSql(sql, parameters);
        // When FixSql returns the identical instance, the command is left untouched and no
        // parameter is pruned.
        if (ReferenceEquals(fixedSql, sql))
        {
            return;
        }

        command.CommandText = fixedSql;
        // Names are copied into a list first, so removing parameters does not alter the collection
        // that OrphanedParameterNames is still enumerating. With :p0 true inlined as 'J', p0 no
        // longer has a placeholder and is removed.
        var parameterNames = command.Parameters
            .Cast<DbParameter>()
            .Select(p => p.ParameterName)
            .ToList();
        foreach (var name in OrphanedParameterNames(fixedSql, parameterNames))
        {
            command.Parameters.RemoveAt(name);
        }
    }

    internal static IEnumerable<string> OrphanedParameterNames(string sql, IEnumerable<string> parameterNames)
    {
        var placeholders = PlaceholderPattern.Matches(sql)
            .Select(m => m.Groups[1].Value)
            .ToHashSet(StringComparer.Ordinal);
        return parameterNames.Where(name => !HasPlaceholder(sql, placeholders, name.TrimStart(':', '@')));
    }

    /// <summary>
    /// Plain names use an exact ordinal lookup in the placeholder set. Other names fall back to an
    /// escaped regex with a trailing word boundary, so :p1 is not found inside :p10.
    /// </summary>
    private static bool HasPlaceholder(string sql, HashSet<string> placeholders, string bareName)
    {
        if (!IsPlainParameterName(bareName))
        {
            return Regex.IsMatch(sql, ":" + Regex.Escape(bareName) + @"\b");
        }
        return placeholders.Contains(bareName);
    }

    /// <summary>
    /// True only for non-empty names made of ASCII letters, digits and underscores, which the
    /// shared \w-based patterns capture whole.
    /// </summary>
    private static bool IsPlainParameterName(string name)
    {
        if (name.Length > 0)
        {
            return name.All(c => char.IsAsciiLetterOrDigit(c) || c == '_');
        }
        return false;
    }

    /// <summary>
    /// Each step is gated by a Contains or IsMatch test. Comparisons against bool parameters are
    /// unwrapped while their placeholders still exist, and the placeholders are inlined afterwards.
    /// Projections become CASE expressions before CASE operands of AND/OR are unwrapped, and ORDER
    /// BY wrapping runs last.
    /// </summary>
    internal static string FixSql(string sql, IEnumerable<(string Name, object Value)> parameters)
    {
        if (string.IsNullOrEmpty(sql))
        {
            return sql;
        }

        // SELECT "ID" FROM "T" WHERE 1 = 1 AND "ID" = CURRENT_IDENTITY_VALUE() becomes SELECT
        // CURRENT_IDENTITY_VALUE() AS "ID" FROM DUMMY.
        if (sql.Contains("CURRENT_IDENTITY_VALUE()", StringComparison.OrdinalIgnoreCase))
        {
            sql = IdentityReadBackPattern.Replace(sql, "SELECT CURRENT_IDENTITY_VALUE() AS $1 FROM DUMMY");
        }

        // This must precede the inlining loop below, because it finds comparisons by placeholder
        // name.
        sql = RewritePredicateBoolComparisons(sql, parameters);

        // Every remaining placeholder of a bool parameter becomes 'J' for true or 'N' for false;
        // the search text is ':' followed by the name as stored.
        foreach (var (name, value) in parameters)
        {
            if (value is bool flag)
            {
                var placeholder = ":" + name;
                if (sql.Contains(placeholder, StringComparison.Ordinal))
                {
                    sql = ReplaceWholePlaceholder(sql, placeholder, flag ? "'J'" : "'N'");
                }
            }
        }

        // Only the parenthesized form (CAST(1 AS BOOLEAN) = TRUE) is replaced, by TRUE; the next
        // block turns the 0 form into FALSE.
        if (sql.Contains("CAST(1 AS BOOLEAN) = TRUE", StringComparison.OrdinalIgnoreCase))
        {
            sql = sql.Replace("(CAST(1 AS BOOLEAN) = TRUE)", "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        if (sql.Contains("CAST(0 AS BOOLEAN) = TRUE", StringComparison.OrdinalIgnoreCase))
        {
            sql = sql.Replace("(CAST(0 AS BOOLEAN) = TRUE)", "FALSE", StringComparison.OrdinalIgnoreCase);
        }

        // "ACTIVE" = TRUE becomes "ACTIVE" = 'J', and = FALSE becomes = 'N'; a parenthesized group
        // compared with a literal was already unwrapped by RewritePredicateBoolComparisons.
        if (sql.Contains("= TRUE", StringComparison.OrdinalIgnoreCase) ||
            sql.Contains("= FALSE", StringComparison.OrdinalIgnoreCase))
        {
            sql = ColEqBoolLiteralPattern.Replace(sql, m =>
                m.Groups[1].Value +
                (m.Groups[2].Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase) ? "'J'" : "'N'"));
        }

        // The arguments swap: CHARINDEX('x', "COL") > 0 becomes LOCATE("COL", 'x') > 0.
        if (sql.Contains("CHARINDEX", StringComparison.OrdinalIgnoreCase))
        {
            sql = CharIndexPattern.Replace(sql, "LOCATE($2, $1) > 0");
        }

        // The top-level rewrite must come first; once BrokenExistsPattern has reduced the prefix
        // to plain EXISTS, TopLevelAnyExistsPattern can no longer match.
        if (sql.Contains("FROM DUMMY WHERE", StringComparison.OrdinalIgnoreCase))
        {
            sql = RewriteTopLevelAnyExists(sql);
            sql = BrokenExistsPattern.Replace(sql, "EXISTS");
        }

        if (sql.Contains("EXISTS", StringComparison.OrdinalIgnoreCase))
        {
            sql = RewriteProjectedExists(sql);
        }

        // "T"."A" = :p0 AS "X" becomes CASE WHEN "T"."A" = :p0 THEN TRUE ELSE FALSE END AS "X".
        if (BareBoolProjectionPattern.IsMatch(sql))
        {
            sql = BareBoolProjectionPattern.Replace(sql, "CASE WHEN $1 THEN TRUE ELSE FALSE END AS $2");
        }

        // CASE WHEN … END IS NULL AS "X" becomes CASE WHEN CASE WHEN … END IS NULL THEN TRUE ELSE
        // FALSE END AS "X".
        if (CaseEndIsNullProjectionPattern.IsMatch(sql))
        {
            sql = CaseEndIsNullProjectionPattern.Replace(sql, "CASE WHEN $1 $2 THEN TRUE ELSE FALSE END AS $3");
        }

        // Only CASE bodies ending in ELSE FALSE can be unwrapped, hence this gate.
        if (sql.Contains("ELSE FALSE", StringComparison.OrdinalIgnoreCase))
        {
            sql = UnwrapBooleanCaseLogicalOperands(sql);
        }

        if (sql.Contains(" AS ", StringComparison.OrdinalIgnoreCase))
        {
            sql = RewriteCompoundBoolProjections(sql);
        }

        // CASE WHEN "C" IS NULL THEN NULL ELSE LOCATE("C", :p0) END > 0 becomes LOCATE("C", :p0) >
        // 0. The after-END form is tried first, then the two forms with the test inside the CASE.
        if (sql.Contains("LOCATE", StringComparison.OrdinalIgnoreCase))
        {
            sql = CaseLocateAfterEnd.Replace(sql, "LOCATE($1, $2) > 0");
            sql = CaseLocateInsideCase.Replace(sql, "LOCATE($1, $2) > 0");
            sql = CaseLocateEqualsInsideCase.Replace(sql, "LOCATE($1, $2) = 1");
        }

        // These two steps run without a gate.
        sql = RewriteBooleanSelectListItems(sql);
        sql = WrapLobOrderColumns(sql);
        return sql;
    }

    /// <summary>
    /// Turns a parenthesized predicate compared with a bool parameter or literal into the predicate
    /// itself or its negation. With :p0 true, ("A" IS NULL) = :p0 becomes ("A" IS NULL), and ("A"
    /// IS NULL) &lt;&gt; :p0 becomes NOT ("A" IS NULL). The placeholder disappears, so FixCommand
    /// later prunes the parameter.
    /// </summary>
    internal static string RewritePredicateBoolComparisons(string sql, IEnumerable<(string Name, object Value)> parameters)
    {
        foreach (var (name, value) in parameters)
        {
            if (value is bool boolValue)
            {
                var bareName = name.TrimStart(':', '@');
                sql = UnwrapPredicateComparisons(
                    sql,
                    text => ComparisonsWithParameter(text, bareName),
                    _ => boolValue);
            }
        }

        // The literal pass covers (…) = TRUE, = FALSE, <> TRUE and <> FALSE, taking the compared
        // value from group 2.
        if (sql.Contains("= TRUE", StringComparison.OrdinalIgnoreCase) ||
            sql.Contains("= FALSE", StringComparison.OrdinalIgnoreCase) ||
            sql.Contains("<> TRUE", StringComparison.OrdinalIgnoreCase) ||
            sql.Contains("<> FALSE", StringComparison.OrdinalIgnoreCase))
        {
            sql = UnwrapPredicateComparisons(
                sql,
                text => PredicateBoolLiteralComparisonPattern.Matches(text),
                m => m.Groups[2].Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase));
        }

        return sql;
    }

    /// <summary>
    /// Each match has the operator in group 1 and its Index on the closing parenthesis, which
    /// UnwrapPredicateComparisons relies on. Names are compared case-insensitively here, unlike the
    /// ordinal lookup in HasPlaceholder.
    /// </summary>
    private static IEnumerable<Match> ComparisonsWithParameter(string sql, string bareName)
    {
        if (!IsPlainParameterName(bareName))
        {
            return Regex.Matches(sql, @"\)\s*(=|<>)\s*:" + Regex.Escape(bareName) + @"\b", RegexOptions.IgnoreCase);
        }
        return PredicateParameterComparisonPattern.Matches(sql)
            .Where(m => string.Equals(m.Groups[2].Value, bareName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Skips occurrences followed by an ASCII letter, digit or underscore, so with placeholder :p1
    /// the text :p10 is left alone. The builder is created on the first real hit, so the original
    /// instance comes back when nothing is replaced.
    /// </summary>
    private static string ReplaceWholePlaceholder(string sql, string placeholder, string replacement)
    {
        StringBuilder? builder = null;
        var copied = 0;
        var index = sql.IndexOf(placeholder, StringComparison.Ordinal);
        while (index >= 0)
        {
            var end = index + placeholder.Length;
            if (end < sql.Length && (char.IsAsciiLetterOrDigit(sql[end]) || sql[end] == '_'))
            {
                index = sql.IndexOf(placeholder, index + 1, StringComparison.Ordinal);
                continue;
            }

            builder ??= new StringBuilder(sql.Length);
            builder.Append(sql, copied, index - copied).Append(replacement);
            copied = end;
            index = sql.IndexOf(placeholder, end, StringComparison.Ordinal);
        }

        if (builder == null)
        {
            return sql;
        }

        builder.Append(sql, copied, sql.Length - copied);
        return builder.ToString();
    }

    /// <summary>
    /// Each pass collects matches afresh, walks them from last to first, applies the first usable
    /// one and starts over, because every edit shifts the indices of the text after it. Passes end
    /// when no match yields an edit; skipped matches stay in the text.
    /// </summary>
    private static string UnwrapPredicateComparisons(
        string sql,
        Func<string, IEnumerable<Match>> findComparisons,
        Func<Match, bool> comparedValue)
    {
        var changed = true;
        while (changed)
        {
            changed = false;
            var comparisons = findComparisons(sql).ToList();
            for (var i = comparisons.Count - 1; i >= 0; i--)
            {
                var comparison = comparisons[i];
                // A '(' directly after a name or quote belongs to a call such as LOWER(…) = :p,
                // and that comparison is left alone.
                var open = FindOpeningParenthesis(sql, comparison.Index);
                if (open < 0 || IsFunctionCall(sql, open))
                {
                    continue;
                }

                var group = sql.Substring(open, comparison.Index + 1 - open);
                // keepAsIs is true for = against true and for <> against false; thus (…) = FALSE
                // gives NOT (…), and (…) <> FALSE gives (…).
                var keepAsIs = comparedValue(comparison) == (comparison.Groups[1].Value == "=");
                // When EXISTS precedes the group, possibly with the 1 AS X FROM DUMMY WHERE
                // prefix, the edit starts at that match, so the prefix is dropped and NOT lands
                // before EXISTS: EXISTS (SELECT …) = FALSE becomes NOT EXISTS (SELECT …).
                var existsMatch = ExistsBeforeGroupPattern.Match(sql.Substring(0, open));
                if (existsMatch.Success)
                {
                    open = existsMatch.Index;
                    group = "EXISTS " + group;
                }

                var replacement = keepAsIs ? group : "NOT " + group;
                sql = sql.Substring(0, open) + replacement + sql.Substring(comparison.Index + comparison.Length);
                changed = true;
                break;
            }
        }
        return sql;
    }

    /// <summary>
    /// A '(' preceded by a letter, digit, underscore or double quote counts as a call; at index 0
    /// nothing precedes it.
    /// </summary>
    private static bool IsFunctionCall(string sql, int openingIndex)
    {
        if (openingIndex == 0)
        {
            return false;
        }
        var previous = sql[openingIndex - 1];
        return char.IsLetterOrDigit(previous) || previous == '_' || previous == '"';
    }

    /// <summary>
    /// Walks backward from the ')' at closingIndex, counting ')' up and '(' down, and returns the
    /// '(' that brings the count back to zero, or -1 if the text runs out. Quotes are not
    /// considered.
    /// </summary>
    private static int FindOpeningParenthesis(string sql, int closingIndex)
    {
        var depth = 0;
        for (var i = closingIndex; i >= 0; i--)
        {
            if (sql[i] == ')')
            {
                depth++;
            }
            else if (sql[i] == '(')
            {
                depth--;
                if (depth == 0)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Visits every ORDER BY, including those inside subqueries, and rewrites only the clause text.
    /// For example, ORDER BY "T"."BEZ" DESC becomes ORDER BY TO_NVARCHAR("T"."BEZ") DESC. Unchanged
    /// text is copied in bulk, and the original instance is returned when no clause matches.
    /// </summary>
    internal static string WrapLobOrderColumns(string sql)
    {
        StringBuilder? builder = null;
        var copied = 0;
        var searchFrom = 0;
        while (true)
        {
            var orderByIndex = sql.IndexOf("ORDER BY", searchFrom, StringComparison.OrdinalIgnoreCase);
            if (orderByIndex < 0)
            {
                break;
            }

            var clauseStart = orderByIndex + "ORDER BY".Length;
            var clauseEnd = FindOrderByClauseEnd(sql, clauseStart);
            var clause = sql.Substring(clauseStart, clauseEnd - clauseStart);
            if (LobOrderColumnPattern.IsMatch(clause))
            {
                builder ??= new StringBuilder(sql.Length + 32);
                builder.Append(sql, copied, clauseStart - copied);
                builder.Append(LobOrderColumnPattern.Replace(clause, m => "TO_NVARCHAR(" + m.Value + ")"));
                copied = clauseEnd;
            }
            // Searching resumes at the clause end, so each clause is examined once.
            searchFrom = clauseEnd;
        }

        if (builder == null)
        {
            return sql;
        }

        builder.Append(sql, copied, sql.Length - copied);
        return builder.ToString();
    }

    /// <summary>
    /// The clause ends at the first ')' closing a parenthesis opened before it, as when ORDER BY
    /// sits in a subquery. It also ends at a terminator keyword starting a word at depth 0, or at
    /// the end of text. Parentheses opened inside the clause, such as function arguments, are
    /// stepped over.
    /// </summary>
    private static int FindOrderByClauseEnd(string sql, int clauseStart)
    {
        var depth = 0;
        for (var i = clauseStart; i < sql.Length; i++)
        {
            var ch = sql[i];
            if (ch == '(')
            {
                depth++;
            }
            else if (ch == ')')
            {
                if (depth == 0)
                {
                    return i;
                }
                depth--;
            }
            else if (depth == 0 && char.IsLetter(ch) && (i == 0 || !char.IsLetterOrDigit(sql[i - 1])))
            {
                var terminator = OrderByClauseTerminator.Match(sql, i);
                if (terminator.Success && terminator.Index == i)
                {
                    return i;
                }
            }
        }
        return sql.Length;
    }

    /// <summary>
    /// Finds the first SELECT at any depth and the FROM at its own depth, returning the text as is
    /// without both. List items, split on top-level commas after any modifier, are rewritten
    /// recursively for inner subqueries, then wrapped if predicate-valued. Text from FROM onward
    /// recurses for later SELECTs; each call gets shorter text, so recursion ends. SELECT "A" &gt;
    /// "B" AS "X" FROM "T" becomes SELECT CASE WHEN "A" &gt; "B" THEN TRUE ELSE FALSE END AS "X"
    /// FROM "T".
    /// </summary>
    private static string RewriteBooleanSelectListItems(string sql)
    {
        var selectIndex = FindKeyword(sql, "SELECT", 0, false);
        if (selectIndex < 0)
        {
            return sql;
        }

        var listStart = selectIndex + "SELECT".Length;
        var fromIndex = FindKeyword(sql, "FROM", listStart, true);
        if (fromIndex < 0)
        {
            return sql;
        }

        var list = sql.Substring(listStart, fromIndex - listStart);
        var modifierMatch = SelectListModifierPattern.Match(list);
        var modifier = modifierMatch.Success ? modifierMatch.Value : string.Empty;
        list = list.Substring(modifier.Length);

        var builder = new StringBuilder(sql.Length + 64);
        builder.Append(sql, 0, listStart).Append(modifier);
        var first = true;
        foreach (var item in SplitTopLevelItems(list))
        {
            if (!first)
            {
                builder.Append(',');
            }
            first = false;
            builder.Append(WrapBooleanItem(RewriteBooleanSelectListItems(item)));
        }
        builder.Append(RewriteBooleanSelectListItems(sql.Substring(fromIndex)));
        return builder.ToString();
    }

    /// <summary>
    /// Splits an item into leading whitespace, expression, trailing whitespace and alias, wraps
    /// only the expression and reassembles the pieces, keeping spacing and alias; items that are
    /// not predicates come back unchanged.
    /// </summary>
    private static string WrapBooleanItem(string item)
    {
        var aliasMatch = TrailingAliasPattern.Match(item);
        var alias = aliasMatch.Success ? aliasMatch.Value : string.Empty;
        var body = aliasMatch.Success ? item.Substring(0, aliasMatch.Index) : item;
        var expression = body.TrimStart();
        var leading = body.Substring(0, body.Length - expression.Length);
        var trailing = string.Empty;
        var end = expression.Length;
        while (end > 0 && char.IsWhiteSpace(expression[end - 1]))
        {
            end--;
        }
        if (end < expression.Length)
        {
            trailing = expression.Substring(end);
            expression = expression.Substring(0, end);
        }

        if (expression.Length == 0 || !IsPredicateValued(expression))
        {
            return item;
        }
        return $"{leading}CASE WHEN {expression} THEN TRUE ELSE FALSE END{trailing}{alias}";
    }

    /// <summary>
    /// Fully enclosing parentheses are peeled first, so ((A = B)) is judged as A = B, while (A) +
    /// (B) keeps its parentheses because the first '(' closes early. Peeled text starting with
    /// SELECT is a scalar subquery and is not a predicate.
    /// </summary>
    private static bool IsPredicateValued(string expression)
    {
        var text = expression.Trim();
        while (text.Length > 1 && text[0] == '(' && FindMatchingClose(text, 0) == text.Length - 1)
        {
            text = text.Substring(1, text.Length - 2).Trim();
        }

        if (text.Length == 0 || IsKeywordAt(text, 0, "SELECT"))
        {
            return false;
        }
        return CarriesPredicateAtTopLevel(text);
    }

    /// <summary>
    /// Quote-aware forward match from the '(' at open; returns -1 when it never closes.
    /// </summary>
    private static int FindMatchingClose(string expression, int open)
    {
        var depth = 0;
        for (var i = open; i < expression.Length; i++)
        {
            var ch = expression[i];
            if (ch == '\'' || ch == '"')
            {
                i = SkipQuoted(expression, i);
            }
            else if (ch == '(')
            {
                depth++;
            }
            else if (ch == ')')
            {
                if (--depth == 0)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// True when a comparison operator, != or a predicate keyword occurs outside parentheses,
    /// quotes and CASE…END. Single characters cover &lt;=, &gt;= and &lt;&gt;. Because CASE
    /// contents are ignored, an already wrapped CASE WHEN a = b THEN TRUE ELSE FALSE END is not
    /// wrapped again, and F(a = b) does not count.
    /// </summary>
    private static bool CarriesPredicateAtTopLevel(string expression)
    {
        var depth = 0;
        var caseDepth = 0;
        for (var i = 0; i < expression.Length; i++)
        {
            var ch = expression[i];
            if (ch == '\'' || ch == '"')
            {
                i = SkipQuoted(expression, i);
            }
            else if (ch == '(')
            {
                depth++;
            }
            else if (ch == ')')
            {
                depth--;
            }
            else if (depth == 0)
            {
                // CASE and END are consumed as whole words, so the keyword checks never see their
                // letters; caseDepth rises and falls with them.
                if (IsKeywordAt(expression, i, "CASE"))
                {
                    caseDepth++;
                    i += "CASE".Length - 1;
                }
                else if (IsKeywordAt(expression, i, "END"))
                {
                    caseDepth--;
                    i += "END".Length - 1;
                }
                else if (caseDepth == 0)
                {
                    if (ch == '<' || ch == '=' || ch == '>' ||
                        (ch == '!' && i + 1 < expression.Length && expression[i + 1] == '='))
                    {
                        return true;
                    }
                    foreach (var keyword in PredicateKeywords)
                    {
                        if (IsKeywordAt(expression, i, keyword))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Commas inside parentheses or quotes do not split. Items keep their surrounding whitespace,
    /// and an empty list yields one empty item.
    /// </summary>
    private static List<string> SplitTopLevelItems(string list)
    {
        var items = new List<string>();
        var depth = 0;
        var itemStart = 0;
        for (var i = 0; i < list.Length; i++)
        {
            var ch = list[i];
            if (ch == '\'' || ch == '"')
            {
                i = SkipQuoted(list, i);
            }
            else if (ch == '(')
            {
                depth++;
            }
            else if (ch == ')')
            {
                depth--;
            }
            else if (ch == ',' && depth == 0)
            {
                items.Add(list.Substring(itemStart, i - itemStart));
                itemStart = i + 1;
            }
        }
        items.Add(list.Substring(itemStart));
        return items;
    }

    /// <summary>
    /// Quote-aware scan for a whole-word keyword from start. With requireTopDepth, only depth 0
    /// relative to start counts, and a ')' closing a parenthesis opened before start ends the
    /// search with -1, so the FROM of an enclosing query is never picked.
    /// </summary>
    private static int FindKeyword(string sql, string keyword, int start, bool requireTopDepth)
    {
        var depth = 0;
        for (var i = start; i < sql.Length; i++)
        {
            var ch = sql[i];
            if (ch == '\'' || ch == '"')
            {
                i = SkipQuoted(sql, i);
            }
            else if (ch == '(')
            {
                depth++;
            }
            else if (ch == ')')
            {
                depth--;
                if (requireTopDepth && depth < 0)
                {
                    return -1;
                }
            }
            else if ((!requireTopDepth || depth == 0) && IsKeywordAt(sql, i, keyword))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns the index of the quote that closes the one at index, treating a doubled quote as
    /// escaped, so 'it''s' is read as one literal; an unclosed quote returns the last index so the
    /// callers' loops end.
    /// </summary>
    private static int SkipQuoted(string sql, int index)
    {
        var quote = sql[index];
        for (var i = index + 1; i < sql.Length; i++)
        {
            if (sql[i] == quote)
            {
                if (i + 1 < sql.Length && sql[i + 1] == quote)
                {
                    i++;
                }
                else
                {
                    return i;
                }
            }
        }
        return sql.Length - 1;
    }

    /// <summary>
    /// Rewrites parenthesized groups that are not call arguments and that carry a quoted alias or,
    /// at depth 0, are followed by a comma or FROM. The content must be an IS [NOT] NULL predicate,
    /// not a subquery. ("A" IS NULL OR "B" = 1) AS "X" becomes CASE WHEN ("A" IS NULL OR "B" = 1)
    /// THEN TRUE ELSE FALSE END AS "X". Other groups are stepped into with depth counted, so nested
    /// groups are examined too.
    /// </summary>
    private static string RewriteCompoundBoolProjections(string sql)
    {
        StringBuilder? builder = null;
        var index = 0;
        var copied = 0;
        var depth = 0;
        while (index < sql.Length)
        {
            var ch = sql[index];
            if (ch != '(')
            {
                if (ch == ')')
                {
                    depth--;
                }
                index++;
                continue;
            }

            if (index > 0)
            {
                var previous = sql[index - 1];
                if (char.IsLetterOrDigit(previous) || previous == '_')
                {
                    depth++;
                    index++;
                    continue;
                }
            }

            var close = FindMatchingParen(sql, index);
            if (close < 0)
            {
                depth++;
                index++;
                continue;
            }

            var rest = sql.Substring(close + 1);
            var aliasMatch = AliasSuffixPattern.Match(rest);
            // Without an alias, a group counts only at depth 0, outside every group stepped into
            // earlier.
            var atListBoundary = !aliasMatch.Success && depth == 0 && SelectListBoundaryPattern.IsMatch(rest);
            if (!aliasMatch.Success && !atListBoundary)
            {
                depth++;
                index++;
                continue;
            }

            var inner = sql.Substring(index + 1, close - index - 1);
            var hasIsNull = IsNullKeywordPattern.IsMatch(inner) && IsPredicateValued(inner);
            var isDerivedTable = DerivedTableStartPattern.IsMatch(inner);
            if (!hasIsNull || isDerivedTable)
            {
                depth++;
                index++;
                continue;
            }

            builder ??= new StringBuilder(sql.Length + 64);
            builder.Append(sql, copied, index - copied);
            builder.Append("CASE WHEN (").Append(inner).Append(") THEN TRUE ELSE FALSE END");
            if (aliasMatch.Success)
            {
                builder.Append(" AS ").Append(aliasMatch.Groups[1].Value);
                // Scanning resumes after the consumed alias; depth is unchanged because the
                // rewritten group opened and closed within what was consumed.
                index = copied = close + 1 + aliasMatch.Length;
            }
            else
            {
                index = copied = close + 1;
            }
        }

        if (builder == null)
        {
            return sql;
        }

        builder.Append(sql, copied, sql.Length - copied);
        return builder.ToString();
    }

    /// <summary>
    /// Each EXISTS (…) or NOT EXISTS (…) followed directly by AS "alias" becomes CASE WHEN … THEN
    /// TRUE ELSE FALSE END AS "alias". A head without an alias is stepped into at open + 1, so an
    /// aliased EXISTS inside it is still found; unbalanced parentheses stop the scan.
    /// </summary>
    private static string RewriteProjectedExists(string sql)
    {
        StringBuilder? builder = null;
        var copied = 0;
        var position = 0;
        while (position < sql.Length)
        {
            var head = ExistsHeadPattern.Match(sql, position);
            if (!head.Success)
            {
                break;
            }

            var open = head.Index + head.Length - 1;
            var close = FindMatchingParen(sql, open);
            if (close < 0)
            {
                break;
            }

            var aliasMatch = AliasSuffixPattern.Match(sql.Substring(close + 1));
            if (!aliasMatch.Success)
            {
                position = open + 1;
                continue;
            }

            builder ??= new StringBuilder(sql.Length + 64);
            builder.Append(sql, copied, head.Index - copied);
            builder.Append("CASE WHEN ")
                .Append(sql, head.Index, close + 1 - head.Index)
                .Append(" THEN TRUE ELSE FALSE END AS ")
                .Append(aliasMatch.Groups[1].Value);
            copied = position = close + 1 + aliasMatch.Length;
        }

        if (builder == null)
        {
            return sql;
        }

        builder.Append(sql, copied, sql.Length - copied);
        return builder.ToString();
    }

    /// <summary>
    /// SELECT 1 AS X FROM DUMMY WHERE EXISTS (SELECT …) becomes SELECT CASE WHEN EXISTS (SELECT …)
    /// THEN TRUE ELSE FALSE END FROM DUMMY, followed by whatever came after the closing
    /// parenthesis. Leading whitespace is kept, and only a form at the very start of the text is
    /// rewritten.
    /// </summary>
    private static string RewriteTopLevelAnyExists(string sql)
    {
        var match = TopLevelAnyExistsPattern.Match(sql);
        if (!match.Success)
        {
            return sql;
        }

        var open = match.Index + match.Length - 1;
        var close = FindMatchingParen(sql, open);
        if (close < 0)
        {
            return sql;
        }

        var leadingWhitespace = match.Groups[1].Value;
        var inner = sql.Substring(open + 1, close - open - 1);
        var rest = sql.Substring(close + 1);
        return leadingWhitespace + "SELECT CASE WHEN EXISTS (" + inner + ") THEN TRUE ELSE FALSE END FROM DUMMY" + rest;
    }

    /// <summary>
    /// A CASE…END with AND or OR directly after END or before CASE, whose body is exactly WHEN cond
    /// THEN TRUE ELSE FALSE, becomes (cond). WHERE CASE WHEN "A" IS NULL THEN TRUE ELSE FALSE END
    /// AND "B" = 1 gives WHERE ("A" IS NULL) AND "B" = 1. Any other CASE is passed by moving just
    /// beyond its keyword, so CASEs nested inside are still examined; a CASE without a matching END
    /// stops the scan.
    /// </summary>
    private static string UnwrapBooleanCaseLogicalOperands(string sql)
    {
        StringBuilder? builder = null;
        var copied = 0;
        var position = 0;
        while (position < sql.Length)
        {
            var caseIndex = IndexOfKeyword(sql, "CASE", position);
            if (caseIndex < 0)
            {
                break;
            }

            var endIndex = FindMatchingEnd(sql, caseIndex);
            if (endIndex < 0)
            {
                break;
            }

            var afterEnd = endIndex + "END".Length;
            var bodyStart = caseIndex + "CASE".Length;
            var body = sql.Substring(bodyStart, endIndex - bodyStart);
            if ((NextTokenIsLogicalOperator(sql, afterEnd) || PreviousTokenIsLogicalOperator(sql, caseIndex)) &&
                TryReadBooleanCasePredicate(body, out var predicate))
            {
                builder ??= new StringBuilder(sql.Length + 64);
                builder.Append(sql, copied, caseIndex - copied);
                builder.Append('(').Append(predicate).Append(')');
                copied = position = afterEnd;
            }
            else
            {
                position = caseIndex + "CASE".Length;
            }
        }

        if (builder == null)
        {
            return sql;
        }

        builder.Append(sql, copied, sql.Length - copied);
        return builder.ToString();
    }

    /// <summary>
    /// The condition runs from after the first WHEN to the first THEN outside any nested CASE…END.
    /// The rest must match BooleanCaseTailPattern, so a second WHEN branch or other results are
    /// refused, as is an empty condition.
    /// </summary>
    private static bool TryReadBooleanCasePredicate(string body, out string predicate)
    {
        predicate = string.Empty;
        var start = 0;
        while (start < body.Length && char.IsWhiteSpace(body[start]))
        {
            start++;
        }

        if (!IsKeywordAt(body, start, "WHEN"))
        {
            return false;
        }

        var conditionStart = start + "WHEN".Length;
        var depth = 0;
        var thenIndex = -1;
        for (var i = conditionStart; i < body.Length; i++)
        {
            if (IsKeywordAt(body, i, "CASE"))
            {
                depth++;
                i += "CASE".Length - 1;
            }
            else if (IsKeywordAt(body, i, "END"))
            {
                depth--;
                i += "END".Length - 1;
            }
            else if (depth == 0 && IsKeywordAt(body, i, "THEN"))
            {
                thenIndex = i;
                break;
            }
        }

        if (thenIndex < 0 || !BooleanCaseTailPattern.IsMatch(body.Substring(thenIndex)))
        {
            return false;
        }

        predicate = body.Substring(conditionStart, thenIndex - conditionStart).Trim();
        return predicate.Length > 0;
    }

    /// <summary>
    /// Counts whole-word CASE and END from caseIdx and returns the END that balances the first
    /// CASE, or -1. Quoted literals are not skipped, but a double quote next to the word blocks a
    /// match through IsIdentifierChar.
    /// </summary>
    private static int FindMatchingEnd(string sql, int caseIdx)
    {
        var depth = 0;
        for (var i = caseIdx; i < sql.Length; i++)
        {
            if (IsKeywordAt(sql, i, "CASE"))
            {
                depth++;
                i += "CASE".Length - 1;
            }
            else if (IsKeywordAt(sql, i, "END"))
            {
                depth--;
                if (depth == 0)
                {
                    return i;
                }
                i += "END".Length - 1;
            }
        }
        return -1;
    }

    /// <summary>
    /// Linear scan for the first whole-word occurrence at or after startAt; -1 if none.
    /// </summary>
    private static int IndexOfKeyword(string sql, string keyword, int startAt)
    {
        for (var i = startAt; i <= sql.Length - keyword.Length; i++)
        {
            if (IsKeywordAt(sql, i, keyword))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Case-insensitive match at i where neither neighbour is a letter, digit, underscore or double
    /// quote. An out-of-range i, including a negative one, gives false, which
    /// PreviousTokenIsLogicalOperator relies on near the start of text.
    /// </summary>
    private static bool IsKeywordAt(string s, int i, string keyword)
    {
        if (i < 0 || i + keyword.Length > s.Length)
        {
            return false;
        }
        if (string.Compare(s, i, keyword, 0, keyword.Length, StringComparison.OrdinalIgnoreCase) != 0)
        {
            return false;
        }
        if (i > 0 && IsIdentifierChar(s[i - 1]))
        {
            return false;
        }
        var after = i + keyword.Length;
        return after >= s.Length || !IsIdentifierChar(s[after]);
    }

    /// <summary>
    /// The double quote counts as part of an identifier, so a quoted name such as "END" or "IN" is
    /// never read as a keyword.
    /// </summary>
    private static bool IsIdentifierChar(char c)
    {
        return char.IsLetterOrDigit(c) || c == '_' || c == '"';
    }

    private static bool NextTokenIsLogicalOperator(string sql, int from)
    {
        var i = from;
        while (i < sql.Length && char.IsWhiteSpace(sql[i]))
        {
            i++;
        }
        return IsKeywordAt(sql, i, "AND") || IsKeywordAt(sql, i, "OR");
    }

    /// <summary>
    /// Skips whitespace backward, then tests whether AND or OR ends at the last non-space
    /// character; for X AND CASE, i lands on D and AND is checked at i - 2.
    /// </summary>
    private static bool PreviousTokenIsLogicalOperator(string sql, int before)
    {
        var i = before - 1;
        while (i >= 0 && char.IsWhiteSpace(sql[i]))
        {
            i--;
        }
        return IsKeywordAt(sql, i - "AND".Length + 1, "AND") || IsKeywordAt(sql, i - "OR".Length + 1, "OR");
    }

    /// <summary>
    /// Forward counterpart of FindOpeningParenthesis that returns the ')' balancing the '(' at
    /// openIdx, or -1; quotes are not considered.
    /// </summary>
    private static int FindMatchingParen(string sql, int openIdx)
    {
        var depth = 0;
        for (var i = openIdx; i < sql.Length; i++)
        {
            var ch = sql[i];
            if (ch == '(')
            {
                depth++;
            }
            else if (ch == ')')
            {
                depth--;
                if (depth == 0)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    public HanaCommandInterceptor()
    {
    }
}
