using System.Collections.Generic;

namespace BeasBusiness.Models.CustomField
{
    /// <summary>
    /// Metadata available to a formula source.
    /// </summary>
    public sealed record CustomFieldSourceMetadata
    {
        /// <summary>Business entity name exposed by the API.</summary>
        public required string EntityName { get; init; }

        /// <summary>Persisted database table or view.</summary>
        public string TableName { get; init; } = string.Empty;

        /// <summary>True when this source can host catalogue fields.</summary>
        public bool Supported { get; init; }

        /// <summary>Physical columns available for catalogue fields and formula references.</summary>
        public IReadOnlyList<CustomFieldColumnInfo> Columns { get; init; } = global::System.Array.Empty<CustomFieldColumnInfo>();

        /// <summary>Navigation properties exposed by the generated ORM model.</summary>
        public IReadOnlyList<CustomFieldNavigationInfo> Navigations { get; init; } = global::System.Array.Empty<CustomFieldNavigationInfo>();

        /// <summary>Operands special supported by formulas.</summary>
        public IReadOnlyList<CustomFieldFormulaOperand> Operands { get; init; } = global::System.Array.Empty<CustomFieldFormulaOperand>();

        /// <summary>Reason why column metadata is not available.</summary>
        public string? ColumnsUnavailableReason { get; init; }
    }
}
