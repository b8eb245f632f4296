using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.ChangeLog
{
    /// <summary>
    /// Parameter record for writing change log entries.
    /// Controllers and services construct this record — no static helper calls.
    /// Field names match the predecessor field set (TYP, TYP2, KENNUNG1–3).
    /// </summary>
    public sealed record ChangeLogChangeEntry
    {
        /// <summary>
        /// Use these constants for ChangeType instead of repeating the literals.
        /// </summary>
        public const string NewChangeType = "new";
        public const string FieldChangeType = "change";

        public required string Type { get; init; }
        /// <summary>
        /// Optional members default to an empty string instead of null; required ones must be set
        /// in the initializer.
        /// </summary>
        public string Type2 { get; init; } = string.Empty;
        public required string Identifier1 { get; init; }
        public string Identifier2 { get; init; } = string.Empty;
        public string Identifier3 { get; init; } = string.Empty;
        public required string ChangeType { get; init; }
        public string FieldName { get; init; } = string.Empty;
        public string OldValue { get; init; } = string.Empty;
        public string NewValue { get; init; } = string.Empty;
        /// <summary>
        /// The target columns have length limits, e.g. TYP 10, KENNUNG1 50 and ALTINHALT/NEUINHALT
        /// 255, so keep values within them.
        /// </summary>
        public string KeyField1 { get; init; } = string.Empty;
        public string Reason { get; init; } = string.Empty;
        public required string User { get; init; }
        public required string OriginDetail { get; init; }
    }
}
