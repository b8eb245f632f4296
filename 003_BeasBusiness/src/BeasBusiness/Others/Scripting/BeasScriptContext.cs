/*
 * Holds the state of one script run: a case-insensitive table of text variables, the services the
 * interpreter calls into (supplied through init-only properties) and mutable counters for steps
 * and SQL results. Set with a decimal writes through BeasScriptValues.Text, and Number reads back
 * through BeasScriptValues.TryNumber, so numbers round-trip through their invariant text form.
 * Snapshot and Restore let a caller save the whole table and later put it back.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Others.Scripting
{
    /// <summary>
    /// Everything a script execution needs on the server: its variables, SQL access, user, language,
    /// setup lookup, clock and logger.
    /// </summary>
    internal sealed class BeasScriptContext
    {
        /// <summary>
        /// Keys are trimmed on write and read and compared ignoring case, so " Qty" and "QTY" name
        /// the same variable.
        /// </summary>
        private readonly Dictionary<string, string> variables = new(StringComparer.OrdinalIgnoreCase);

        public BeasScriptContext(int scriptId)
        {
            ScriptId = scriptId;
        }

        public int ScriptId { get; }

        public Func<string, string?>? Resolve { get; init; }

        public required IBeasScriptSql Sql { get; init; }

        public string? User { get; init; }

        public string? Language { get; init; }

        public Func<string, string?>? Setup { get; init; }

        public Func<DateTime> Now { get; init; } = () => DateTime.Now;

        public ILogger? Logger { get; init; }

        /// <summary>Message commands are collected here instead of being shown.</summary>
        public List<string> Messages { get; } = new();

        /// <summary>
        /// Default limit of 100000, paired with the Steps counter below, unless a caller sets
        /// another value.
        /// </summary>
        public int MaxSteps { get; init; } = 100000;
        internal int Steps { get; set; }
        internal int SqlCode { get; set; }

        internal IReadOnlyList<string> SqlResults { get; set; } = Array.Empty<string>();

        internal IReadOnlyDictionary<string, string> PushedVariables { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// A null value is stored as an empty string, so a stored variable never reads back as
        /// null.
        /// </summary>
        public void Set(string name, string value) => variables[name.Trim()] = value ?? string.Empty;

        /// <summary>
        /// Returns a copy, so later Set calls do not change the saved snapshot.
        /// </summary>
        internal IReadOnlyDictionary<string, string> Snapshot() => new Dictionary<string, string>(variables, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Replaces the whole table rather than merging, so variables created after the snapshot
        /// disappear.
        /// </summary>
        internal void Restore(IReadOnlyDictionary<string, string> saved)
        {
            variables.Clear();
            foreach (var pair in saved) variables[pair.Key] = pair.Value;
        }

        public void Set(string name, decimal value) => Set(name, BeasScriptValues.Text(value));

        public bool TryGet(string name, out string value) => variables.TryGetValue(name.Trim(), out value!);

        /// <summary>
        /// An unknown variable reads as the empty string, the same as one set to empty; use TryGet
        /// when that difference matters.
        /// </summary>
        public string Get(string name) => TryGet(name, out var value) ? value : string.Empty;

        /// <summary>
        /// Empty or whitespace text counts as 0 and "3,5" parses as 3.5. Any other non-numeric text
        /// raises a CALC_SCRIPT_FAILED business error that names the variable.
        /// </summary>
        public decimal Number(string name)
        {
            var text = Get(name).Trim();
            if (text.Length == 0) return 0m;
            if (BeasScriptValues.TryNumber(text, out var number)) return number;
            throw BeasScriptErrors.Failed(ScriptId, $"the variable '{name}' is not a number: \"{text}\"");
        }
    }
}
