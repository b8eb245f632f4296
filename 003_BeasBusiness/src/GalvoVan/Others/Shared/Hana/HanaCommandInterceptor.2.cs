/*
 * Rewrites the SQL text of Entity Framework Core reader commands just before they run so HANA
 * accepts it, and appends the text and driver message of each failed command to a per-day log
 * file. Both reader hooks call FixCommand, which passes the text and parameter values to FixSql
 * and writes the result back only when a different string comes out. FixSql is a fixed chain of
 * text passes: boolean parameters and TRUE/FALSE comparisons become 'J'/'N' literals, CHARINDEX
 * becomes LOCATE, and EXISTS, comparison or IS NULL values in select lists are wrapped in CASE
 * WHEN … THEN TRUE ELSE FALSE END. Such wrappers that sit next to AND/OR are unwrapped again, and
 * null-guarded LOCATE cases are reduced. Later passes depend on the output of earlier ones, so
 * their order matters. The hand-written scanners share SkipQuoted, IsKeywordAt and the paren
 * matchers, and no state is kept outside the command text.
 */
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace BeasBusiness.Others.Shared.Hana
{
    /// <summary>
    /// Holds no instance state: every pattern is a static compiled Regex shared by all instances,
    /// and Regex matching may run on several threads at once.
    /// </summary>
    public class HanaCommandInterceptor : DbCommandInterceptor
    {
        /// <summary>
        /// Matches a null-guarded LOCATE compared after the END, optionally in parentheses; the
        /// conditional (?(open)\)) demands a closing paren only when an opening one was taken.
        /// Named groups are numbered after unnamed ones, so $1 and $2 are still the two LOCATE
        /// arguments, e.g. "(CASE WHEN :p0 IS NULL THEN NULL ELSE LOCATE("Name", :p0) END &gt; 0)"
        /// becomes "LOCATE("Name", :p0) &gt; 0".
        /// </summary>
        private static readonly Regex CaseLocateAfterEnd = new Regex(
            @"(?<open>\()?CASE\s+WHEN\s+(?:(?!\bCASE\b).)+?\s+IS\s+NULL\s+THEN\s+NULL\s+ELSE\s+LOCATE\(((?:[^(),]+|\([^()]*\))+),\s*(:\w+)\)\s*END\s*>\s*0(?(open)\))",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Same null guard, but here the "&gt; 0" sits inside the CASE before END; the first LOCATE
        /// argument may hold one level of parentheses but no top-level comma, and the second must
        /// be a :name parameter.
        /// </summary>
        private static readonly Regex CaseLocateInsideCase = new Regex(
            @"CASE\s+WHEN\s+(?:(?!\bCASE\b).)+?\s+IS\s+NULL\s+THEN\s+NULL\s+ELSE\s+LOCATE\(((?:[^(),]+|\([^()]*\))+),\s*(:\w+)\)\s*>\s*0\s*END",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Variant of the inside-CASE form for LOCATE(...) = 1, which is kept as "= 1" in the
        /// replacement.
        /// </summary>
        private static readonly Regex CaseLocateEqualsInsideCase = new Regex(
            @"CASE\s+WHEN\s+(?:(?!\bCASE\b).)+?\s+IS\s+NULL\s+THEN\s+NULL\s+ELSE\s+LOCATE\(((?:[^(),]+|\([^()]*\))+),\s*(:\w+)\)\s*=\s*1\s*END",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// The first argument cannot contain a comma and the second cannot contain ')', so only
        /// simple arguments match; the replacement swaps them, e.g. CHARINDEX(:p0, "Name") &gt; 0
        /// becomes LOCATE("Name", :p0) &gt; 0.
        /// </summary>
        private static readonly Regex CharIndexPattern = new Regex(
            @"CHARINDEX\(([^,]+),\s*([^)]+)\)\s*>\s*0",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        // A "1 AS X FROM DUMMY WHERE EXISTS" skeleton left inside a larger
        // statement is collapsed to a plain EXISTS.
        private static readonly Regex BrokenExistsPattern = new Regex(
            @"\b1\s+AS\s+X\s+FROM\s+DUMMY\s+WHERE\s+EXISTS\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        // A top-level collection "Any()" is translated to
        // "SELECT 1 AS X FROM DUMMY WHERE EXISTS (<subquery>)"; it is rebuilt
        // into "SELECT CASE WHEN EXISTS (...) THEN TRUE ELSE FALSE END FROM DUMMY".
        private static readonly Regex TopLevelAnyExistsPattern = new Regex(
            @"^(\s*)SELECT\s+1\s+AS\s+X\s+FROM\s+DUMMY\s+WHERE\s+EXISTS\s*\(",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Needs a double-quoted identifier on the left, e.g. "t"."Active" = TRUE matches at
        /// "Active"; an unquoted left side is not touched.
        /// </summary>
        private static readonly Regex ColEqBoolLiteralPattern = new Regex(
            @"(""[^""]+""\s*=\s*)(TRUE|FALSE)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // A bare comparison projected with an alias ("col" = :p AS "Alias")
        // is wrapped into a boolean CASE expression.
        private static readonly Regex BareBoolProjectionPattern = new Regex(
            @"((?:""[^""]+""\.)?""[^""]+""\s*(?:=|<>|IS\s+NULL|IS\s+NOT\s+NULL|<|>|<=|>=)\s*(?::\w+)?)\s+AS\s+(""[^""]+"")",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Only a double-quoted alias at the very end of an item is split off; its length includes
        /// the leading whitespace.
        /// </summary>
        private static readonly Regex TrailingAliasPattern = new Regex(
            @"\s+AS\s+""[^""]+""\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // A SELECT-list modifier between SELECT and the item list (DISTINCT,
        // ALL, TOP n / TOP (n)); it must stay outside the rewritten items.
        private static readonly Regex SelectListModifierPattern = new Regex(
            @"^\s*(?:DISTINCT|ALL|TOP\s*\(\s*\d+\s*\)|TOP\s+\d+)\s",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// The CASE body may not cross an END, so a CASE that contains a nested CASE never matches;
        /// the result turns "CASE … END IS NULL AS "x"" into a boolean CASE around it.
        /// </summary>
        private static readonly Regex CaseEndIsNullProjectionPattern = new Regex(
            @"(CASE\b(?:(?!\bEND\b)[\s\S])*\bEND)\s+(IS\s+(?:NOT\s+)?NULL)\s+AS\s+(""[^""]+"")",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Anchored at the start and applied to the text just after a closing paren; at least one
        /// whitespace is required before AS, and Match.Length includes it, so callers can skip the
        /// whole alias.
        /// </summary>
        private static readonly Regex AliasSuffixPattern = new Regex(
            @"^\s+AS\s+(""[^""]+"")",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// The match ends on the opening paren, so Index + Length - 1 is the position handed to
        /// FindMatchingParen.
        /// </summary>
        private static readonly Regex ExistsHeadPattern = new Regex(
            @"\b(?:NOT\s+)?EXISTS\s*\(",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Marks a parenthesised expression that ends a select-list item without an alias: next
        /// comes a comma or FROM.
        /// </summary>
        private static readonly Regex SelectListBoundaryPattern = new Regex(
            @"^\s*(?:,|FROM\b)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex IsNullKeywordPattern = new Regex(
            @"\bIS\s+(?:NOT\s+)?NULL\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Used to keep derived tables and scalar subqueries, whose parenthesised text starts with
        /// SELECT, out of the boolean wrapping.
        /// </summary>
        private static readonly Regex DerivedTableStartPattern = new Regex(
            @"^\s*SELECT\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Requires the text from THEN to be exactly THEN TRUE ELSE FALSE, so a CASE with further
        /// WHEN arms or other result values never matches.
        /// </summary>
        private static readonly Regex BooleanCaseTailPattern = new Regex(
            @"^THEN\s+TRUE\s+ELSE\s+FALSE\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// AS is not listed, so an alias on its own never makes an item predicate-valued; each
        /// entry is matched only as a whole word.
        /// </summary>
        private static readonly string[] PredicateKeywords =
            { "IS", "AND", "OR", "NOT", "LIKE", "IN", "BETWEEN", "EXISTS" };

        /// <summary>
        /// Only the two reader hooks call FixCommand, so non-query and scalar executions keep their
        /// text as generated.
        /// </summary>
        public override InterceptionResult<DbDataReader> ReaderExecuting(
            DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
        {
            FixCommand(command);
            return base.ReaderExecuting(command, eventData, result);
        }

        public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(
            DbCommand command, CommandEventData eventData,
            InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
        {
            FixCommand(command);
            return base.ReaderExecutingAsync(command, eventData, result, cancellationToken);
        }

        // Persists every SQL sent to HANA that fails, together with the
        // driver's message.
        public override void CommandFailed(DbCommand command, CommandErrorEventData eventData)
        {
            // Logs the text as it was sent, i.e. after FixCommand's rewriting for reader commands.
            LogFailedSql(command.CommandText, eventData.Exception.Message);
            base.CommandFailed(command, eventData);
        }

        public override Task CommandFailedAsync(DbCommand command, CommandErrorEventData eventData,
            CancellationToken cancellationToken = default)
        {
            LogFailedSql(command.CommandText, eventData.Exception.Message);
            return base.CommandFailedAsync(command, eventData, cancellationToken);
        }

        /// <summary>
        /// The file name takes the local date, so a new file starts each day; File.AppendAllText
        /// creates the file when it is missing and the directory is created first.
        /// </summary>
        private static void LogFailedSql(string? sql, string error)
        {
            try
            {
                var dir = Path.Combine(AppContext.BaseDirectory, "logs");
                Directory.CreateDirectory(dir);
                var file = Path.Combine(dir, $"BeasWebServer_{DateTime.Now:yyyyMMdd}.log");
                var entry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [HANA-SQL-ERROR]\nSQL: {sql}\nERROR: {error}\n{new string('-', 80)}\n";
                File.AppendAllText(file, entry);
            }
            catch { /* logging must never break the query */ }
        }

        /// <summary>
        /// Reads CommandText, and when it is null or empty the command is left alone.
        /// </summary>
        private static void FixCommand(DbCommand command)
        {
            var sql = command.CommandText;
            if (string.IsNullOrEmpty(sql))
            {
                return;
            }

            // The tuple sequence is lazy and is enumerated by FixSql's parameter loop.
            var parameters = command.Parameters.Cast<DbParameter>().Select(p => (p.ParameterName, p.Value));
            var fixedSql = FixSql(sql, parameters);
            // FixSql returns the same instance when no pass produced new text, but the select-list
            // pass builds a new string whenever a SELECT with a top-level FROM exists, so such
            // commands are reassigned even if the text is equal.
            if (!ReferenceEquals(fixedSql, sql))
            {
                command.CommandText = fixedSql;
            }
        }

        // Pure text rewriting for HANA compatibility; static and
        // DbCommand-free so it can be driven directly.
        internal static string FixSql(string sql, IEnumerable<(string Name, object? Value)> parameters)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return sql;
            }

            // Bool parameters are inlined as the 'J'/'N' literals used
            // throughout this schema.
            foreach (var (name, value) in parameters)
            {
                // Only values boxed as bool are inlined; the DbParameter objects stay in the
                // command, but the text no longer refers to them.
                if (value is bool b)
                {
                    // Whole-name replace: a parameter named p1 does not match inside ":p10".
                    var token = ":" + name;
                    if (sql.Contains(token, StringComparison.Ordinal))
                    {
                        sql = Regex.Replace(sql, Regex.Escape(token) + @"(?!\w)", b ? "'J'" : "'N'");
                    }
                }
            }

            // Drop the redundant "= TRUE" on constant boolean casts.
            if (sql.Contains("CAST(1 AS BOOLEAN) = TRUE", StringComparison.OrdinalIgnoreCase))
            {
                // The Contains test only gates the work; only the parenthesised form is replaced.
                sql = sql.Replace("(CAST(1 AS BOOLEAN) = TRUE)", "TRUE", StringComparison.OrdinalIgnoreCase);
            }
            if (sql.Contains("CAST(0 AS BOOLEAN) = TRUE", StringComparison.OrdinalIgnoreCase))
            {
                sql = sql.Replace("(CAST(0 AS BOOLEAN) = TRUE)", "FALSE", StringComparison.OrdinalIgnoreCase);
            }

            // Columns compared against TRUE/FALSE are compared against 'J'/'N' instead.
            if (sql.Contains("= TRUE", StringComparison.OrdinalIgnoreCase)
                || sql.Contains("= FALSE", StringComparison.OrdinalIgnoreCase))
            {
                // The evaluator keeps group 1 (identifier and "=") and swaps the literal, e.g.
                // "Active" = FALSE becomes "Active" = 'N'.
                sql = ColEqBoolLiteralPattern.Replace(sql, m =>
                    m.Groups[1].Value + (m.Groups[2].Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase) ? "'J'" : "'N'"));
            }

            // HANA has no CHARINDEX; CHARINDEX(x, y) > 0 becomes LOCATE(y, x) > 0.
            if (sql.Contains("CHARINDEX", StringComparison.OrdinalIgnoreCase))
            {
                sql = CharIndexPattern.Replace(sql, "LOCATE($2, $1) > 0");
            }

            if (sql.Contains("FROM DUMMY WHERE", StringComparison.OrdinalIgnoreCase))
            {
                // Must run before BrokenExistsPattern, which would otherwise consume the "1 AS X
                // FROM DUMMY WHERE EXISTS" of a statement-level Any and leave no CASE around it.
                sql = RewriteTopLevelAnyExists(sql);
                sql = BrokenExistsPattern.Replace(sql, "EXISTS");
            }
            if (sql.Contains("EXISTS", StringComparison.OrdinalIgnoreCase))
            {
                // The statement-level CASE WHEN EXISTS (...) built above is not wrapped twice,
                // because THEN, not an alias, follows its closing paren.
                sql = RewriteProjectedExists(sql);
            }
            if (BareBoolProjectionPattern.IsMatch(sql))
            {
                // The right side is a :name parameter or nothing, so a comparison between two
                // columns is left to the select-list pass at the end, e.g. "o"."Qty" > :p1 AS
                // "Big" becomes CASE WHEN "o"."Qty" > :p1 THEN TRUE ELSE FALSE END AS "Big".
                sql = BareBoolProjectionPattern.Replace(sql, "CASE WHEN $1 THEN TRUE ELSE FALSE END AS $2");
            }
            if (CaseEndIsNullProjectionPattern.IsMatch(sql))
            {
                sql = CaseEndIsNullProjectionPattern.Replace(
                    sql, "CASE WHEN $1 $2 THEN TRUE ELSE FALSE END AS $3");
            }
            if (sql.Contains("ELSE FALSE", StringComparison.OrdinalIgnoreCase))
            {
                // Runs after the wrapping passes so that wrappers they produced inside AND/OR
                // chains are turned back into plain predicates.
                sql = UnwrapBooleanCaseLogicalOperands(sql);
            }
            if (sql.Contains(" AS ", StringComparison.OrdinalIgnoreCase))
            {
                sql = RewriteCompoundBoolProjections(sql);
            }
            if (sql.Contains("LOCATE", StringComparison.OrdinalIgnoreCase))
            {
                // AfterEnd runs first because it may also take the surrounding parentheses; the
                // other two handle comparisons placed inside the CASE.
                sql = CaseLocateAfterEnd.Replace(sql, @"LOCATE($1, $2) > 0");
                sql = CaseLocateInsideCase.Replace(sql, @"LOCATE($1, $2) > 0");
                sql = CaseLocateEqualsInsideCase.Replace(sql, @"LOCATE($1, $2) = 1");
            }

            // A predicate-valued select-list item ("x < y AS "v"") cannot stand
            // as a HANA select-list item; wrap it into a boolean CASE.
            sql = RewriteBooleanSelectListItems(sql);

            return sql;
        }

        // Wraps every predicate-valued select-list item into
        // "CASE WHEN <pred> THEN TRUE ELSE FALSE END" (HANA has no boolean
        // select-list expression). Comma separators are recognised only at
        // depth zero after stepping over string literals and nested parens, so
        // commas inside function calls and nested CASE arms are never split.
        // A keyword predicate (LIKE/IN/BETWEEN/IS/AND/OR/NOT/EXISTS) or a
        // comparison counts as predicate-valued; plain scalars and subqueries
        // pass through. The item's trailing alias stays outside the wrapper.
        private static string RewriteBooleanSelectListItems(string sql)
        {
            // The first SELECT may sit inside parentheses; text before it is copied unchanged.
            var select = FindKeyword(sql, "SELECT", 0, requireTopDepth: false);
            if (select < 0)
            {
                return sql;
            }

            var listStart = select + "SELECT".Length;
            // FROM is searched at the paren depth of this list, so a FROM inside a subquery item
            // is not taken as the list's end; no FROM leaves the text unchanged.
            var from = FindKeyword(sql, "FROM", listStart, requireTopDepth: true);
            if (from < 0)
            {
                return sql;
            }

            var list = sql[listStart..from];
            // Only one modifier is peeled off, and the text it matched, including its trailing
            // whitespace, is written back before the items.
            var modifier = SelectListModifierPattern.Match(list);
            var modifierText = modifier.Success ? modifier.Value : string.Empty;
            list = list[modifierText.Length..];

            var rewritten = new System.Text.StringBuilder(sql.Length + 64);
            rewritten.Append(sql, 0, listStart).Append(modifierText);

            var first = true;
            foreach (var item in SplitTopLevelItems(list))
            {
                if (!first)
                {
                    rewritten.Append(',');
                }

                first = false;
                // Each item is processed recursively first, so select lists of subqueries inside
                // an item are handled before the item itself is judged.
                rewritten.Append(WrapBooleanItem(RewriteBooleanSelectListItems(item)));
            }

            // The tail from FROM onward is processed again, reaching later SELECTs such as
            // subqueries in FROM or WHERE and further branches; each call consumes at least one
            // SELECT, so the recursion ends.
            rewritten.Append(RewriteBooleanSelectListItems(sql[from..]));
            return rewritten.ToString();
        }

        /// <summary>
        /// Splits an item into leading whitespace, core expression, trailing whitespace and quoted
        /// alias, and wraps only the core, e.g. ` "a" &lt; "b" AS "v"` becomes ` CASE WHEN "a" &lt;
        /// "b" THEN TRUE ELSE FALSE END AS "v"`.
        /// </summary>
        private static string WrapBooleanItem(string item)
        {
            var alias = TrailingAliasPattern.Match(item);
            var aliasText = alias.Success ? alias.Value : string.Empty;
            var expression = alias.Success ? item[..alias.Index] : item;

            var leading = expression.TrimStart();
            var leadingWs = expression[..(expression.Length - leading.Length)];
            var trailing = string.Empty;
            var end = leading.Length;
            while (end > 0 && char.IsWhiteSpace(leading[end - 1]))
            {
                end--;
            }

            if (end < leading.Length)
            {
                trailing = leading[end..];
                leading = leading[..end];
            }

            // Empty items, such as the single item of an empty list, and scalar items come back as
            // the same string.
            if (leading.Length == 0 || !IsPredicateValued(leading))
            {
                return item;
            }

            return leadingWs + "CASE WHEN " + leading + " THEN TRUE ELSE FALSE END" + trailing + aliasText;
        }

        private static bool IsPredicateValued(string expression)
        {
            // A fully parenthesised expression is unwrapped first, so
            // "((a IS NULL) OR (b = 1))" is itself seen as compound.
            var inner = expression.Trim();
            // The match must close at the last character, so "(a) OR (b)" is not unwrapped, while
            // "((a = 1))" becomes "a = 1" after two rounds.
            while (inner.Length > 1 && inner[0] == '(' && FindMatchingClose(inner, 0) == inner.Length - 1)
            {
                inner = inner[1..^1].Trim();
            }

            // A scalar subquery starting with SELECT counts as a value, not a predicate, even if
            // its body compares things.
            if (inner.Length == 0 || IsKeywordAt(inner, 0, "SELECT"))
            {
                return false;
            }

            return CarriesPredicateAtTopLevel(inner);
        }

        /// <summary>
        /// Unlike FindMatchingParen, steps over quoted text, so a paren inside 'x(' or "a)" is not
        /// counted; returns -1 when the text is unbalanced.
        /// </summary>
        private static int FindMatchingClose(string expression, int open)
        {
            var depth = 0;
            for (var i = open; i < expression.Length; i++)
            {
                var c = expression[i];
                if (c == '\'' || c == '"')
                {
                    i = SkipQuoted(expression, i);
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')' && --depth == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Looks only at depth zero outside any CASE, so "COALESCE("a" = 1, 0)" and an existing
        /// "CASE WHEN x = 1 THEN TRUE ELSE FALSE END" report false, while "CASE … END IS NULL" or
        /// "a" IN (1, 2) report true.
        /// </summary>
        private static bool CarriesPredicateAtTopLevel(string expression)
        {
            var depth = 0;
            var caseDepth = 0;
            for (var i = 0; i < expression.Length; i++)
            {
                var c = expression[i];
                if (c == '\'' || c == '"')
                {
                    i = SkipQuoted(expression, i);
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                }
                else if (depth == 0)
                {
                    // CASE and END are counted only at paren depth zero; a CASE inside parentheses
                    // is already hidden by depth.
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
                    else if (caseDepth == 0
                             && (c is '<' or '=' or '>' || (c == '!' && i + 1 < expression.Length && expression[i + 1] == '=')))
                    {
                        // '<', '=' and '>' cover <>, <= and >= too, and "!=" is checked as a pair
                        // so a lone '!' does not count.
                        return true;
                    }
                    else if (caseDepth == 0)
                    {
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
        /// Commas inside quotes or parentheses do not split; the last piece is always added, so an
        /// empty list yields one empty item.
        /// </summary>
        private static List<string> SplitTopLevelItems(string list)
        {
            var items = new List<string>();
            var depth = 0;
            var start = 0;
            for (var i = 0; i < list.Length; i++)
            {
                var c = list[i];
                if (c == '\'' || c == '"')
                {
                    i = SkipQuoted(list, i);
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                }
                else if (c == ',' && depth == 0)
                {
                    items.Add(list[start..i]);
                    start = i + 1;
                }
            }

            items.Add(list[start..]);
            return items;
        }

        // Whole-word, case-insensitive keyword search that steps over quoted
        // regions and, with requireTopDepth, ignores keywords inside parens.
        private static int FindKeyword(string sql, string keyword, int start, bool requireTopDepth)
        {
            var depth = 0;
            for (var i = start; i < sql.Length; i++)
            {
                var c = sql[i];
                if (c == '\'' || c == '"')
                {
                    i = SkipQuoted(sql, i);
                    continue;
                }

                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                    // A ')' that takes the depth below zero means the enclosing paren has closed
                    // before any FROM at this level, e.g. "(SELECT 1)", and the search ends with
                    // -1.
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
        /// Returns the index of the closing quote, and callers' loops then step past it.
        /// </summary>
        private static int SkipQuoted(string sql, int index)
        {
            var quote = sql[index];
            for (var i = index + 1; i < sql.Length; i++)
            {
                if (sql[i] != quote)
                {
                    continue;
                }

                // A doubled quote is an escaped quote inside the literal, e.g. 'it''s' is skipped
                // as one literal.
                if (i + 1 < sql.Length && sql[i + 1] == quote)
                {
                    i++;
                    continue;
                }

                return i;
            }

            // An unterminated literal runs to the end of the text, which ends the caller's scan.
            return sql.Length - 1;
        }

        /// <summary>
        /// Wraps a parenthesised predicate that contains IS [NOT] NULL and stands as a select-list
        /// value, e.g. `("a" IS NULL OR "b" = 1) AS "F"` becomes `CASE WHEN ("a" IS NULL OR "b" =
        /// 1) THEN TRUE ELSE FALSE END AS "F"`; returns the input instance when nothing changes.
        /// </summary>
        private static string RewriteCompoundBoolProjections(string sql)
        {
            System.Text.StringBuilder? rewritten = null;
            var pos = 0;
            var copied = 0;
            var parenDepth = 0;
            while (pos < sql.Length)
            {
                var c = sql[pos];
                if (c == '(')
                {
                    if (pos > 0)
                    {
                        var prev = sql[pos - 1];
                        // A paren glued to a name, such as LOCATE( or COALESCE(, is a function
                        // call; it is only counted in parenDepth and its contents are scanned
                        // further.
                        if (char.IsLetterOrDigit(prev) || prev == '_')
                        {
                            parenDepth++;
                            pos++;
                            continue;
                        }
                    }

                    // Paren matching here counts parens inside quoted text too; an unbalanced
                    // paren is stepped into like any other.
                    var close = FindMatchingParen(sql, pos);
                    if (close < 0)
                    {
                        parenDepth++;
                        pos++;
                        continue;
                    }

                    var afterClose = sql[(close + 1)..];
                    var alias = AliasSuffixPattern.Match(afterClose);
                    // Without an alias, only a group at parenDepth zero followed by a comma or
                    // FROM counts, so unaliased groups inside calls or subqueries stay as they
                    // are.
                    var bareProjection = !alias.Success && parenDepth == 0
                                         && SelectListBoundaryPattern.IsMatch(afterClose);
                    if (!alias.Success && !bareProjection)
                    {
                        parenDepth++;
                        pos++;
                        continue;
                    }

                    var expr = sql[(pos + 1)..close];
                    var startsWithNull = IsNullKeywordPattern.IsMatch(expr) && IsPredicateValued(expr);
                    var startsWithSelect = DerivedTableStartPattern.IsMatch(expr);
                    // The depth is raised and the scan goes inside, so aliased items within a
                    // derived table or a nested group can still be wrapped.
                    if (!startsWithNull || startsWithSelect)
                    {
                        parenDepth++;
                        pos++;
                        continue;
                    }

                    rewritten ??= new System.Text.StringBuilder(sql.Length + 64);
                    rewritten.Append(sql, copied, pos - copied);
                    rewritten.Append("CASE WHEN (").Append(expr).Append(") THEN TRUE ELSE FALSE END");
                    if (alias.Success)
                    {
                        rewritten.Append(" AS ").Append(alias.Groups[1].Value);
                        // alias.Length includes the whitespace before AS, so pos lands just after
                        // the alias's closing quote and the rewritten group's ')' is never counted
                        // against parenDepth.
                        pos = close + 1 + alias.Length;
                    }
                    else
                    {
                        pos = close + 1;
                    }

                    copied = pos;
                    continue;
                }

                if (c == ')')
                {
                    parenDepth--;
                }

                pos++;
            }

            if (rewritten is null)
            {
                return sql;
            }

            rewritten.Append(sql, copied, sql.Length - copied);
            return rewritten.ToString();
        }

        private static string RewriteProjectedExists(string sql)
        {
            // An [NOT] EXISTS (...) followed by an AS "alias" is a projected
            // boolean and becomes a CASE expression; any other EXISTS is skipped.
            System.Text.StringBuilder? rewritten = null;
            var copied = 0;
            var scan = 0;
            while (scan < sql.Length)
            {
                var head = ExistsHeadPattern.Match(sql, scan);
                if (!head.Success)
                {
                    break;
                }

                // open is the '(' matched at the end of the EXISTS head.
                var open = head.Index + head.Length - 1;
                var close = FindMatchingParen(sql, open);
                if (close < 0)
                {
                    break;
                }

                // The alias must follow the closing paren directly, separated only by whitespace.
                var alias = AliasSuffixPattern.Match(sql[(close + 1)..]);
                if (!alias.Success)
                {
                    // Moving just past the '(' keeps EXISTS heads inside this subquery eligible.
                    scan = open + 1;
                    continue;
                }

                rewritten ??= new System.Text.StringBuilder(sql.Length + 64);
                rewritten.Append(sql, copied, head.Index - copied);
                rewritten.Append("CASE WHEN ").Append(sql, head.Index, close + 1 - head.Index).Append(" THEN TRUE ELSE FALSE END AS ").Append(alias.Groups[1].Value);
                // After a rewrite the scan resumes after the alias, so EXISTS heads inside the
                // wrapped subquery are not visited again.
                scan = close + 1 + alias.Length;
                copied = scan;
            }

            if (rewritten is null)
            {
                return sql;
            }

            rewritten.Append(sql, copied, sql.Length - copied);
            return rewritten.ToString();
        }

        // A top-level Any() becomes
        // "SELECT CASE WHEN EXISTS (...) THEN TRUE ELSE FALSE END FROM DUMMY".
        private static string RewriteTopLevelAnyExists(string sql)
        {
            // The pattern is anchored to the start of the whole text, so only a statement that
            // begins with this skeleton, after optional whitespace, is rebuilt.
            var top = TopLevelAnyExistsPattern.Match(sql);
            if (!top.Success)
            {
                return sql;
            }

            var open = top.Index + top.Length - 1;
            var close = FindMatchingParen(sql, open);
            if (close < 0)
            {
                return sql;
            }

            // The leading whitespace is kept, and everything after the subquery's closing paren is
            // appended unchanged.
            var indent = top.Groups[1].Value;
            var subquery = sql.Substring(open + 1, close - open - 1);
            var rest = sql[(close + 1)..];
            return indent + "SELECT CASE WHEN EXISTS (" + subquery + ") THEN TRUE ELSE FALSE END FROM DUMMY" + rest;
        }

        // A "CASE WHEN <pred> THEN TRUE ELSE FALSE END" operand next to
        // AND/OR is replaced by the parenthesised predicate itself.
        private static string UnwrapBooleanCaseLogicalOperands(string sql)
        {
            const string CaseEnd = "END";

            System.Text.StringBuilder? rewritten = null;
            var copied = 0;
            var scan = 0;
            while (true)
            {
                // IndexOfKeyword does not step over quoted text, so a CASE inside a string literal
                // is seen too.
                var caseIndex = IndexOfKeyword(sql, "CASE", scan);
                if (caseIndex < 0)
                {
                    break;
                }

                var caseEndIndex = FindMatchingEnd(sql, caseIndex);
                if (caseEndIndex < 0)
                {
                    break;
                }

                // Index just past END, e.g. CASE at 10 and END at 50 give 53; it is both the start
                // for the next-token check and the resume point.
                var caseExprLen = caseEndIndex + CaseEnd.Length;

                // The body passed on excludes the CASE and END keywords; either an AND/OR right
                // after END or one right before CASE qualifies, e.g. "CASE WHEN "a" = 1 THEN TRUE
                // ELSE FALSE END AND "b" = 2" becomes "("a" = 1) AND "b" = 2".
                if ((NextTokenIsLogicalOperator(sql, caseExprLen) || PreviousTokenIsLogicalOperator(sql, caseIndex))
                    && TryReadBooleanCasePredicate(sql[(caseIndex + "CASE".Length)..caseEndIndex], out var predicate))
                {
                    rewritten ??= new System.Text.StringBuilder(sql.Length + 64);
                    rewritten.Append(sql, copied, caseIndex - copied);
                    rewritten.Append('(').Append(predicate).Append(')');
                    copied = scan = caseExprLen;
                    continue;
                }

                // Advancing only past the CASE keyword lets nested CASE expressions inside a
                // non-matching one be examined.
                scan = caseIndex + "CASE".Length;
            }

            if (rewritten is null)
            {
                return sql;
            }

            rewritten.Append(sql, copied, sql.Length - copied);
            return rewritten.ToString();
        }

        /// <summary>
        /// Succeeds only for a body of the form WHEN &lt;pred&gt; THEN TRUE ELSE FALSE and outputs
        /// the trimmed predicate.
        /// </summary>
        private static bool TryReadBooleanCasePredicate(string body, out string predicate)
        {
            predicate = string.Empty;
            var whenStart = 0;
            while (whenStart < body.Length && char.IsWhiteSpace(body[whenStart]))
            {
                whenStart++;
            }

            if (!IsKeywordAt(body, whenStart, "WHEN"))
            {
                return false;
            }

            var whenBody = whenStart + "WHEN".Length;
            var thenIndex = -1;
            var caseDepth = 0;
            // Nested CASE … END inside the condition is skipped by counting, so a THEN belonging
            // to a nested CASE is not taken.
            for (var i = whenBody; i < body.Length; i++)
            {
                if (IsKeywordAt(body, i, "CASE"))
                {
                    caseDepth++;
                    i += "CASE".Length - 1;
                    continue;
                }

                if (IsKeywordAt(body, i, "END"))
                {
                    caseDepth--;
                    i += "END".Length - 1;
                    continue;
                }

                if (caseDepth == 0 && IsKeywordAt(body, i, "THEN"))
                {
                    thenIndex = i;
                    break;
                }
            }

            if (thenIndex < 0 || !BooleanCaseTailPattern.IsMatch(body[thenIndex..]))
            {
                return false;
            }

            // A WHEN directly followed by THEN gives an empty predicate and is rejected.
            predicate = body[whenBody..thenIndex].Trim();
            return predicate.Length > 0;
        }

        /// <summary>
        /// Returns the index of the END that brings the count back to zero, or -1 when it never
        /// does; the keyword at caseIdx itself raises the count to one.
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
                    continue;
                }

                if (IsKeywordAt(sql, i, "END"))
                {
                    depth--;
                    if (depth == 0)
                    {
                        return i;
                    }

                    i += "END".Length - 1;
                    continue;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the first whole-word, case-insensitive match at or after startAt, or -1.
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
        /// Returns false for a position out of range, so callers can probe negative indices without
        /// checking.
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
            // The identifier test includes '"', so quoted names such as "END" or "Case" are never
            // taken as keywords.
            if (i > 0 && IsIdentifierChar(s[i - 1]))
            {
                return false;
            }
            var j = i + keyword.Length;
            return j >= s.Length || !IsIdentifierChar(s[j]);
        }

        private static bool IsIdentifierChar(char c) =>
            char.IsLetterOrDigit(c) || c == '_' || c == '"';

        /// <summary>
        /// Skips whitespace from the given index and reports whether AND or OR starts there.
        /// </summary>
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
        /// Walks back over whitespace to the last character before the index and checks whether AND
        /// or OR ends there, e.g. "x OR CASE" checks "OR" at the two characters before the space.
        /// </summary>
        private static bool PreviousTokenIsLogicalOperator(string sql, int before)
        {
            var i = before - 1;
            while (i >= 0 && char.IsWhiteSpace(sql[i]))
            {
                i--;
            }

            return IsKeywordAt(sql, i - "AND".Length + 1, "AND")
                   || IsKeywordAt(sql, i - "OR".Length + 1, "OR");
        }

        /// <summary>
        /// Counts every parenthesis, including ones inside quoted text; returns -1 when the paren
        /// at openIdx is never closed, and callers then leave that text as it is.
        /// </summary>
        private static int FindMatchingParen(string sql, int openIdx)
        {
            var depth = 0;
            for (var i = openIdx; i < sql.Length; i++)
            {
                var c = sql[i];
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')') 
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
    }
}
