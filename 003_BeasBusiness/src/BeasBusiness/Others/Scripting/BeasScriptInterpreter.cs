using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace BeasBusiness.Others.Scripting
{
    /// <summary>
    /// Runs a calculation script on the server, one statement a line: <c>setvar=name=value</c>,
    /// <c>if a = b then</c> / <c>else</c> / <c>end if</c>, <c>while a &lt; b</c> / <c>end while</c>,
    /// a single <c>select … into a,b from …</c>, <c>push</c> / <c>pop</c> of the variables and
    /// <c>return</c>. Text is converted before use: <c>&lt;name&gt;</c> placeholders (variables, the
    /// caller's values, <c>&lt;setup.x&gt;</c>) and <c>%function(args)</c> calls. Desktop-only
    /// commands are skipped; any other command fails the script.
    /// </summary>
    internal static partial class BeasScriptInterpreter
    {
        /// <summary>A placeholder <c>&lt;name&gt;</c>; the group is the name. <c>&lt;&gt;</c> and <c>&lt;=</c> are not one.</summary>
        [GeneratedRegex(@"<([^<>=\s'][^<>']*)>")]
        internal static partial Regex Placeholder();

        [GeneratedRegex(@"%([A-Za-z_:]+)\(([^()]*)\)")]
        private static partial Regex FunctionCall();

        [GeneratedRegex(@"^(.*?)\s*(<>|!=|<=|>=|=|<|>)\s*(.*)$", RegexOptions.Singleline)]
        private static partial Regex Comparison();

        public static void Run(string script, BeasScriptContext context)
        {
            var lines = (script ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n')
                .Select(line => line.Trim()).ToList();
            Execute(lines, 0, lines.Count, context);
        }

        /// <summary>Runs lines [from, to); false when a return stopped the script.</summary>
        private static bool Execute(List<string> lines, int from, int to, BeasScriptContext context)
        {
            int i = from;
            while (i < to)
            {
                string line = lines[i];
                if (line.Length == 0 || line.StartsWith("//", StringComparison.Ordinal) || line.StartsWith("--", StringComparison.Ordinal))
                {
                    i++;
                    continue;
                }

                if (++context.Steps > context.MaxSteps)
                    throw BeasScriptErrors.Failed(context.ScriptId, $"more than {context.MaxSteps} steps");

                var (command, parameter) = Split(line);
                switch (command)
                {
                    case "if":
                    {
                        var (elseAt, endAt) = Block(lines, i, to, "if", context);
                        bool holds = Condition(parameter, context);
                        bool go = holds
                            ? Execute(lines, i + 1, elseAt ?? endAt, context)
                            : elseAt is null || Execute(lines, elseAt.Value + 1, endAt, context);
                        if (!go) return false;
                        i = endAt + 1;
                        continue;
                    }
                    case "while":
                    {
                        var (_, endAt) = Block(lines, i, to, "while", context);
                        while (Condition(parameter, context))
                        {
                            if (++context.Steps > context.MaxSteps)
                                throw BeasScriptErrors.Failed(context.ScriptId, $"more than {context.MaxSteps} steps");
                            if (!Execute(lines, i + 1, endAt, context)) return false;
                        }
                        i = endAt + 1;
                        continue;
                    }
                    case "setvar":
                    {
                        int at = parameter.IndexOf('=');
                        if (at <= 0)
                            throw BeasScriptErrors.Failed(context.ScriptId, $"setvar needs name=value: \"{line}\"");
                        context.Set(parameter[..at].Trim(), Convert(parameter[(at + 1)..], context));
                        break;
                    }
                    case "select":
                        Select(line, context);
                        break;
                    case "push":
                        context.PushedVariables = context.Snapshot();
                        break;
                    case "pop":
                        context.Restore(context.PushedVariables);
                        break;
                    case "return":
                    case "exit":
                        return false;
                    default:
                        if (!BeasScriptCommands.Skip(context, command, parameter, text => Convert(text, context)))
                            throw BeasScriptErrors.Unsupported(context.ScriptId, command);
                        break;
                }

                i++;
            }

            return true;
        }

        /// <summary>The command (lower case) and its parameter: "cmd=param" or "cmd param".</summary>
        private static (string Command, string Parameter) Split(string line)
        {
            int at = line.IndexOfAny(new[] { '=', ' ', '\t' });
            if (at < 0) return (line.ToLowerInvariant(), string.Empty);
            string command = line[..at].Trim().ToLowerInvariant();
            string parameter = line[(at + 1)..].Trim();
            // "end if" and "end while" name their block with a space.
            if (command == "end") return ("end" + parameter.ToLowerInvariant(), string.Empty);
            return (command, parameter);
        }

        /// <summary>The else line (if any) and the closing line of the block opened at <paramref name="start"/>.</summary>
        private static (int? Else, int End) Block(List<string> lines, int start, int to, string kind, BeasScriptContext context)
        {
            int depth = 0;
            int? elseAt = null;
            for (int k = start + 1; k < to; k++)
            {
                var (command, _) = Split(lines[k]);
                if (command == kind) depth++;
                else if (command == "end" + kind || command == "end" + kind + ";" || (kind == "while" && command == "wend"))
                {
                    if (depth == 0) return (elseAt, k);
                    depth--;
                }
                else if (kind == "if" && command == "else" && depth == 0) elseAt = k;
            }

            throw BeasScriptErrors.Failed(context.ScriptId, $"'{kind}' without 'end {kind}'");
        }

        /// <summary>
        /// "a op b [then]", joined by "and" / "or" from left to right; both sides converted first.
        /// Two numbers compare as numbers, anything else as trimmed text without quotes.
        /// </summary>
        private static bool Condition(string parameter, BeasScriptContext context)
        {
            string text = parameter.Trim();
            if (text.EndsWith(" then", StringComparison.OrdinalIgnoreCase)) text = text[..^5];
            var parts = Regex.Split(text, @"\s+(and|or)\s+", RegexOptions.IgnoreCase);
            bool result = Compare(parts[0], context);
            for (int k = 1; k + 1 < parts.Length; k += 2)
            {
                bool next = Compare(parts[k + 1], context);
                result = parts[k].Equals("and", StringComparison.OrdinalIgnoreCase) ? result && next : result || next;
            }

            return result;
        }

        private static bool Compare(string text, BeasScriptContext context)
        {
            string converted = Convert(text, context);
            var match = Comparison().Match(converted);
            if (!match.Success)
                throw BeasScriptErrors.Failed(context.ScriptId, $"not a condition: \"{text.Trim()}\"");
            string left = Unquote(match.Groups[1].Value);
            string right = Unquote(match.Groups[3].Value);
            int order = BeasScriptValues.TryNumber(left, out var a) && BeasScriptValues.TryNumber(right, out var b)
                ? a.CompareTo(b)
                : string.CompareOrdinal(left, right);
            return match.Groups[2].Value switch
            {
                "=" => order == 0,
                "<>" or "!=" => order != 0,
                "<" => order < 0,
                ">" => order > 0,
                "<=" => order <= 0,
                _ => order >= 0,
            };
        }

        private static string Unquote(string text)
        {
            string value = text.Trim();
            if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[^1] == value[0])
                value = value[1..^1];
            return value;
        }

        /// <summary>
        /// Placeholders first (an unknown one stays as written), then function calls from the
        /// innermost out; a function that gives null drops its call.
        /// </summary>
        internal static string Convert(string text, BeasScriptContext context)
        {
            string value = Placeholder().Replace(text, m => Lookup(m.Groups[1].Value, context) ?? m.Value);
            while (FunctionCall().Match(value) is { Success: true } call)
            {
                var args = call.Groups[2].Value.Length == 0
                    ? new List<string>()
                    : call.Groups[2].Value.Split(',').Select(Unquote).ToList();
                string? result = BeasScriptFunctions.Compute(call.Groups[1].Value.ToLowerInvariant(), args, context.ScriptId);
                value = value[..call.Index] + (result ?? string.Empty) + value[(call.Index + call.Length)..];
            }

            return value.Trim();
        }

        /// <summary>A setup value, a script variable, or the caller's value; null when none knows the name.</summary>
        private static string? Lookup(string name, BeasScriptContext context)
        {
            string key = name.Trim();
            foreach (var prefix in new[] { "setup.", "msetup.", "setup:", "msetup:" })
            {
                if (key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return context.Setup?.Invoke(key[prefix.Length..].Trim());
            }

            if (context.TryGet(key, out var variable)) return variable;
            return context.Resolve?.Invoke(key);
        }

        /// <summary>
        /// Reads the first row; the "into" names (or else the column names) receive its values,
        /// and sqlcode is 0 for a row, 100 for none.
        /// </summary>
        private static void Select(string line, BeasScriptContext context)
        {
            if (context.Sql is null)
                throw BeasScriptErrors.Unsupported(context.ScriptId, "select");
            BeasScriptSqlStatement statement;
            try
            {
                statement = BeasScriptSqlStatement.Parse(line, name => Lookup(name, context));
            }
            catch (FormatException ex)
            {
                throw BeasScriptErrors.Failed(context.ScriptId, ex.Message);
            }

            var (values, names) = context.Sql.First(statement.Sql, statement.Arguments);
            var texts = (values ?? new object?[names.Length]).Select(Text).ToList();
            var targets = statement.Into.Count > 0 ? statement.Into : names.Select(n => n.ToLowerInvariant()).ToList();
            for (int k = 0; k < targets.Count && k < texts.Count; k++)
                context.Set(targets[k], texts[k]);
            context.SqlCode = values is null ? 100 : 0;
            context.SqlResults = texts;
            context.Set("sqlcode", context.SqlCode.ToString(CultureInfo.InvariantCulture));
        }

        private static string Text(object? value) => value switch
        {
            null or DBNull => string.Empty,
            decimal d => BeasScriptValues.Text(d),
            double d => BeasScriptValues.Text((decimal)d),
            float f => BeasScriptValues.Text((decimal)f),
            int n => n.ToString(CultureInfo.InvariantCulture),
            long n => n.ToString(CultureInfo.InvariantCulture),
            short n => n.ToString(CultureInfo.InvariantCulture),
            DateTime date => BeasScriptDates.Text(date),
            _ => System.Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim() ?? string.Empty,
        };
    }
}
