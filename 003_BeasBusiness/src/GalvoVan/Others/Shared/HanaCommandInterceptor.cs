/*
 * An Entity Framework Core command interceptor that rewrites SQL text before reader commands run
 * and appends the text and error message of failed commands to a daily log file. FixCommand takes
 * the command text and its parameter name/value pairs and passes them to FixSql. FixSql applies a
 * fixed sequence of text rewrites: inlining boolean parameters and TRUE/FALSE column comparisons
 * as 'J'/'N', turning CHARINDEX into LOCATE, reshaping EXISTS-from-DUMMY queries, wrapping
 * comparison projections in CASE WHEN ... THEN TRUE ELSE FALSE END, and unwrapping null-guarded
 * LOCATE expressions. Later steps see the output of earlier ones, so the order of the steps
 * matters. Only the reader-executing hooks call FixCommand, while failures are logged for every
 * command that reaches the failure hooks.
 */
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Hosting;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace BeasBusiness.Others.Shared
{
    /// <summary>
    /// Has no instance state: every pattern is a static compiled regex built once and shared by all
    /// instances.
    /// </summary>
    public class HanaCommandInterceptor : DbCommandInterceptor
    {
        // Matches: CASE WHEN (...) IS NULL THEN NULL ELSE LOCATE(expr, :param) ... END wrappers.
        // The first LOCATE argument may contain one level of nested parentheses.
        private static readonly Regex CaseLocateAfterEnd = new Regex(
            @"\(*CASE\s+WHEN\s+.+?\s+IS\s+NULL\s+THEN\s+NULL\s+ELSE\s+LOCATE\(((?:[^(),]+|\([^()]*\))+),\s*(:\w+)\)\s*END\s*>\s*0\)*",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Same null-guarded LOCATE wrapper, but with the "&gt; 0" test inside the CASE before END;
        /// it collapses to the same LOCATE(expr, :param) &gt; 0.
        /// </summary>
        private static readonly Regex CaseLocateInsideCase = new Regex(
            @"CASE\s+WHEN\s+.+?\s+IS\s+NULL\s+THEN\s+NULL\s+ELSE\s+LOCATE\(((?:[^(),]+|\([^()]*\))+),\s*(:\w+)\)\s*>\s*0\s*END",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Variant where the CASE tests LOCATE(...) = 1, which is a match at the first position;
        /// the "= 1" test is kept when the wrapper is removed.
        /// </summary>
        private static readonly Regex CaseLocateEqualsInsideCase = new Regex(
            @"CASE\s+WHEN\s+.+?\s+IS\s+NULL\s+THEN\s+NULL\s+ELSE\s+LOCATE\(((?:[^(),]+|\([^()]*\))+),\s*(:\w+)\)\s*=\s*1\s*END",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // Matches CHARINDEX(needle, haystack) > 0.
        private static readonly Regex CharIndexPattern = new Regex(
            @"CHARINDEX\(([^,]+),\s*([^)]+)\)\s*>\s*0",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        // Matches `1 AS X FROM DUMMY WHERE EXISTS`, which is reduced to a plain EXISTS.
        private static readonly Regex BrokenExistsPattern = new Regex(
            @"\b1\s+AS\s+X\s+FROM\s+DUMMY\s+WHERE\s+EXISTS\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        // Matches a command that starts with `SELECT 1 AS X FROM DUMMY WHERE EXISTS (`.
        private static readonly Regex TopLevelAnyExistsPattern = new Regex(
            @"^(\s*)SELECT\s+1\s+AS\s+X\s+FROM\s+DUMMY\s+WHERE\s+EXISTS\s*\(",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // Matches a quoted identifier compared with a TRUE/FALSE literal: `"COL" = TRUE` / `= FALSE`.
        private static readonly Regex ColEqBoolLiteralPattern = new Regex(
            @"(""[^""]+""\s*=\s*)(TRUE|FALSE)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Matches an optionally table-qualified quoted column, then a comparison or IS [NOT] NULL,
        /// then an optional :param, directly aliased. For example "t"."Active" = :p0 AS "IsActive"
        /// gives $1 = "t"."Active" = :p0 and $2 = "IsActive".
        /// </summary>
        private static readonly Regex BareBoolProjectionPattern = new Regex(
            @"((?:""[^""]+""\.)?""[^""]+""\s*(?:=|<>|IS\s+NULL|IS\s+NOT\s+NULL|<|>|<=|>=)\s*(?::\w+)?)\s+AS\s+(""[^""]+"")",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches CASE ... END that contains no inner END (the tempered token stops at the first
        /// END), followed by IS [NOT] NULL and an alias.
        /// </summary>
        private static readonly Regex CaseEndIsNullProjectionPattern = new Regex(
            @"(CASE\b(?:(?!\bEND\b)[\s\S])*\bEND)\s+(IS\s+(?:NOT\s+)?NULL)\s+AS\s+(""[^""]+"")",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Anchored at the start of the text that follows a closing parenthesis, so it only matches
        /// an alias placed directly after the group.
        /// </summary>
        private static readonly Regex AliasSuffixPattern = new Regex(
            @"^\s+AS\s+(""[^""]+"")",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// True when the text after a group starts with a comma or FROM, which ends an unaliased
        /// select-list item.
        /// </summary>
        private static readonly Regex SelectListBoundaryPattern = new Regex(
            @"^\s*(?:,|FROM\b)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex IsNullKeywordPattern = new Regex(
            @"\bIS\s+(?:NOT\s+)?NULL\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Detects a parenthesized group that is a subquery, so that group is left alone by the
        /// projection rewrite.
        /// </summary>
        private static readonly Regex DerivedTableStartPattern = new Regex(
            @"^\s*SELECT\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public override InterceptionResult<DbDataReader> ReaderExecuting(
            DbCommand command,
            CommandEventData eventData,
            InterceptionResult<DbDataReader> result)
        {
            // Rewrites CommandText before the base call, so the command that actually executes is
            // the rewritten one.
            FixCommand(command);
            return base.ReaderExecuting(command, eventData, result);
        }

        public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(
            DbCommand command,
            CommandEventData eventData,
            InterceptionResult<DbDataReader> result,
            CancellationToken cancellationToken = default)
        {
            FixCommand(command);
            return base.ReaderExecutingAsync(command, eventData, result, cancellationToken);
        }

        public override void CommandFailed(DbCommand command, CommandErrorEventData eventData)
        {
            // Logs the command text as executed, which is already the rewritten SQL when a reader
            // hook changed it.
            LogFailedSql(command.CommandText, eventData.Exception.Message);
            base.CommandFailed(command, eventData);
        }

        public override Task CommandFailedAsync(DbCommand command, CommandErrorEventData eventData, CancellationToken cancellationToken = default)
        {
            LogFailedSql(command.CommandText, eventData.Exception.Message);
            return base.CommandFailedAsync(command, eventData, cancellationToken);
        }

        /// <summary>
        /// Writes to logs/BeasWebServer_yyyyMMdd.log under the application base directory, one
        /// file per local day. Any I/O failure is swallowed so logging never replaces the original
        /// database error.
        /// </summary>
        private static void LogFailedSql(string sql, string error)
        {
            try
            {
                var logDir = Path.Combine(AppContext.BaseDirectory, "logs");
                Directory.CreateDirectory(logDir);
                var logPath = Path.Combine(logDir, $"BeasWebServer_{DateTime.Now:yyyyMMdd}.log");
                // Each entry is a timestamp header, an SQL line, an ERROR line and an 80-dash
                // separator.
                var text = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [HANA-SQL-ERROR]\n" +
                           $"SQL: {sql}\n" +
                           $"ERROR: {error}\n" +
                           $"{"".PadRight(80, '-')}\n";
                File.AppendAllText(logPath, text);
            }
            catch { }
        }

        private static void FixCommand(DbCommand command)
        {
            string sql = command.CommandText;
            if (string.IsNullOrEmpty(sql)) return;

            var paramPairs = command.Parameters.Cast<DbParameter>()
                .Select(p => (p.ParameterName, p.Value));
            // FixSql hands back the same string instance when no step changed anything, so the
            // command is reassigned only when the text differs.
            string newSql = FixSql(sql, paramPairs);
            if (!ReferenceEquals(newSql, sql))
                command.CommandText = newSql;
        }

        /// <summary>
        /// Works on plain name/value pairs rather than a DbCommand, so the rewrite can run on any
        /// SQL string.
        /// </summary>
        internal static string FixSql(string sql, IEnumerable<(string Name, object Value)> parameters)
        {
            if (string.IsNullOrEmpty(sql)) return sql;

            // Boolean parameters are inlined as 'J'/'N'.
            foreach (var (paramName, value) in parameters)
            {
                // Only bool values are inlined. The (?!\w) lookahead keeps ":p1" from matching the
                // start of ":p10", and the Contains check skips the regex when the placeholder is
                // absent.
                if (value is bool b)
                {
                    string ph = ":" + paramName;
                    if (sql.Contains(ph, StringComparison.Ordinal))
                        sql = Regex.Replace(sql, Regex.Escape(ph) + @"(?!\w)", b ? "'J'" : "'N'");
                }
            }
            // The Contains test uses the bare text, but Replace needs the surrounding parentheses,
            // so only "(CAST(1 AS BOOLEAN) = TRUE)" becomes TRUE.
            if (sql.Contains("CAST(1 AS BOOLEAN) = TRUE", StringComparison.OrdinalIgnoreCase))
                sql = sql.Replace("(CAST(1 AS BOOLEAN) = TRUE)", "TRUE", StringComparison.OrdinalIgnoreCase);
            if (sql.Contains("CAST(0 AS BOOLEAN) = TRUE", StringComparison.OrdinalIgnoreCase))
                sql = sql.Replace("(CAST(0 AS BOOLEAN) = TRUE)", "FALSE", StringComparison.OrdinalIgnoreCase);
            // Column comparisons with TRUE/FALSE literals become comparisons with 'J'/'N'.
            if (sql.Contains("= TRUE", StringComparison.OrdinalIgnoreCase)
                || sql.Contains("= FALSE", StringComparison.OrdinalIgnoreCase))
            {
                // For example "Active" = TRUE becomes "Active" = 'J' and "Active" = FALSE becomes
                // "Active" = 'N'.
                sql = ColEqBoolLiteralPattern.Replace(sql, m =>
                    m.Groups[1].Value + (m.Groups[2].Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase) ? "'J'" : "'N'"));
            }
            // Swaps the argument order: CHARINDEX(:p0, "Name") > 0 becomes LOCATE("Name", :p0) >
            // 0. Arguments that contain commas or closing parentheses do not match and stay
            // unchanged.
            if (sql.Contains("CHARINDEX", StringComparison.OrdinalIgnoreCase))
                sql = CharIndexPattern.Replace(sql, "LOCATE($2, $1) > 0");
            if (sql.Contains("FROM DUMMY WHERE", StringComparison.OrdinalIgnoreCase))
            {
                // Rewrite the top-level row-existence gate first, then any remaining broken EXISTS pattern.
                sql = RewriteTopLevelAnyExists(sql);
                // Must run after RewriteTopLevelAnyExists, because it would otherwise strip the "1
                // AS X FROM DUMMY WHERE" prefix that the top-level pattern needs. Every remaining
                // occurrence collapses to EXISTS.
                sql = BrokenExistsPattern.Replace(sql, "EXISTS");
            }
            // Bare comparison projections are wrapped into a BOOLEAN CASE expression.
            if (BareBoolProjectionPattern.IsMatch(sql))
                sql = BareBoolProjectionPattern.Replace(sql, "CASE WHEN $1 THEN TRUE ELSE FALSE END AS $2");
            // `CASE ... END IS [NOT] NULL AS "alias"` projections are wrapped into a BOOLEAN CASE expression.
            if (CaseEndIsNullProjectionPattern.IsMatch(sql))
                sql = CaseEndIsNullProjectionPattern.Replace(sql, "CASE WHEN $1 $2 THEN TRUE ELSE FALSE END AS $3");
            // Handles parenthesized compound conditions such as ("X" IS NULL OR "Y" = 1) AS "F",
            // which the single-comparison pattern above does not cover.
            if (sql.Contains(" AS ", StringComparison.OrdinalIgnoreCase))
                sql = RewriteCompoundBoolProjections(sql);
            // Runs last, so LOCATE calls produced by the CHARINDEX step are also unwrapped. For
            // example CASE WHEN :p0 IS NULL THEN NULL ELSE LOCATE("Name", :p0) END > 0 becomes
            // LOCATE("Name", :p0) > 0.
            if (sql.Contains("LOCATE", StringComparison.OrdinalIgnoreCase))
            {
                sql = CaseLocateAfterEnd.Replace(sql, "LOCATE($1, $2) > 0");
                sql = CaseLocateInsideCase.Replace(sql, "LOCATE($1, $2) > 0");
                sql = CaseLocateEqualsInsideCase.Replace(sql, "LOCATE($1, $2) = 1");
            }

            return sql;
        }

        /// <summary>
        /// Scans for '(' characters not preceded by an identifier character. A group that is
        /// aliased, or that ends a select-list item at depth 0, has a top-level IS [NOT] NULL and
        /// is not a subquery is replaced by CASE WHEN (group) THEN TRUE ELSE FALSE END with its
        /// alias kept. For example ("X" IS NULL OR "Y" = 1) AS "F" becomes CASE WHEN ("X" IS NULL
        /// OR "Y" = 1) THEN TRUE ELSE FALSE END AS "F".
        /// </summary>
        private static string RewriteCompoundBoolProjections(string sql)
        {
            // Stays null until the first rewrite, so unchanged SQL is returned as the same
            // instance, which FixCommand's reference check depends on.
            StringBuilder output = null;
            int copyStart = 0;
            int i = 0;
            int selectListDepth = 0;
            while (i < sql.Length)
            {
                char chr = sql[i];
                if (chr != '(')
                {
                    // Closing a group that the scan stepped into lowers the depth again.
                    if (chr == ')') selectListDepth--;
                    i++;
                    continue;
                }

                // A '(' at index 0 cannot follow a function name.
                if (i > 0)
                {
                    char prev = sql[i - 1];
                    if (char.IsLetterOrDigit(prev) || prev == '_')
                    {
                        // Function invocation, not a bare projection.
                        selectListDepth++;
                        i++;
                        continue;
                    }
                }

                // An unbalanced group cannot be rewritten, so the scan steps into it and goes on.
                int close = FindMatchingParen(sql, i);
                if (close < 0)
                {
                    selectListDepth++;
                    i++;
                    continue;
                }

                var suffix = sql.Substring(close + 1);
                var aliasMatch = AliasSuffixPattern.Match(suffix);
                // The comma/FROM form counts only at depth 0, so commas inside an enclosing group
                // or call are not taken as select-list separators.
                bool atSelectListBoundary = !aliasMatch.Success
                    && selectListDepth == 0
                    && SelectListBoundaryPattern.IsMatch(suffix);
                // Neither form applies, so the scan steps inside the group and examines its nested
                // groups.
                if (!aliasMatch.Success && !atSelectListBoundary)
                {
                    selectListDepth++;
                    i++;
                    continue;
                }

                var inner = sql.Substring(i + 1, close - i - 1);
                bool hasTopLevelNullRef = HasTopLevelNullRef(inner);
                bool isDerivedTable = DerivedTableStartPattern.IsMatch(inner);
                if (hasTopLevelNullRef && !isDerivedTable)
                {
                    output ??= new StringBuilder(sql.Length + 64);
                    // Copies the untouched text between the last rewrite and this '('.
                    output.Append(sql, copyStart, i - copyStart);
                    output.Append("CASE WHEN (").Append(inner)
                        .Append(") THEN TRUE ELSE FALSE END");
                    if (aliasMatch.Success)
                    {
                        output.Append(" AS ").Append(aliasMatch.Groups[1].Value);
                        // The alias is consumed and re-emitted after a single space, and scanning
                        // resumes after it.
                        i = copyStart = close + 1 + aliasMatch.Length;
                    }
                    else
                    {
                        // In the boundary form the following comma or FROM stays in the text
                        // copied next.
                        i = copyStart = close + 1;
                    }
                    // The rewritten group is skipped whole, so its inner parentheses never change
                    // the depth.
                    continue;
                }

                // A group that qualified but had no top-level null test, or was a subquery, is
                // stepped into like any other.
                selectListDepth++;
                i++;
            }
            if (output == null) return sql;
            output.Append(sql, copyStart, sql.Length - copyStart);
            return output.ToString();
        }

        /// <summary>
        /// True when IS [NOT] NULL occurs outside any nested parentheses and any CASE ... END.
        /// </summary>
        private static bool HasTopLevelNullRef(string inner)
        {
            foreach (Match m in IsNullKeywordPattern.Matches(inner))
            {
                string before = inner.Substring(0, m.Index);
                // Depth comes from counting parentheses in the prefix, so "A IS NULL OR (B)" is
                // top-level at the first match, while "(A IS NULL)" is at depth 1 and gives false.
                int parenDepth = before.Count(c => c == '(') - before.Count(c => c == ')');
                int caseDepth = 0;
                // Each CASE opens and each END closes a level, so a null test between CASE and END
                // does not count.
                foreach (Match k in Regex.Matches(before, @"\b(?:CASE|END)\b", RegexOptions.IgnoreCase))
                    caseDepth += k.Value.Equals("CASE", StringComparison.OrdinalIgnoreCase) ? 1 : -1;
                if (parenDepth == 0 && caseDepth == 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Only applies when the command itself starts with the EXISTS-from-DUMMY shape. SELECT 1
        /// AS X FROM DUMMY WHERE EXISTS (SELECT ...) becomes SELECT CASE WHEN EXISTS (SELECT ...)
        /// THEN TRUE ELSE FALSE END FROM DUMMY, which always yields one TRUE/FALSE row instead of a
        /// row only when the subquery has results.
        /// </summary>
        private static string RewriteTopLevelAnyExists(string sql)
        {
            var m = TopLevelAnyExistsPattern.Match(sql);
            if (!m.Success) return sql;

            // The match ends on the '(' after EXISTS, so this index points at it.
            int openIdx = m.Index + m.Length - 1;
            int closeIdx = FindMatchingParen(sql, openIdx);
            // Unbalanced parentheses leave the SQL unchanged.
            if (closeIdx < 0) return sql;

            string whitespace = m.Groups[1].Value;
            string subquery = sql.Substring(openIdx + 1, closeIdx - openIdx - 1);
            string tail = sql.Substring(closeIdx + 1);

            // Leading whitespace and everything after the closing parenthesis are carried over
            // unchanged.
            return whitespace
                + "SELECT CASE WHEN EXISTS (" + subquery + ") THEN TRUE ELSE FALSE END FROM DUMMY"
                + tail;
        }

        /// <summary>
        /// Expects sql[openIdx] to be '(' and returns the index where the depth returns to zero, or
        /// -1 if it never does; "(a(b))x" from 0 gives 5. Parentheses inside string literals or
        /// quoted identifiers are counted like any others.
        /// </summary>
        private static int FindMatchingParen(string sql, int openIdx)
        {
            int depth = 0;
            for (int i = openIdx; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '(') depth++;
                else if (c == ')')
                {
                    depth--;
                    if (depth == 0) return i;
                }
            }
            return -1;
        }
    }
}
