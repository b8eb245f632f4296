using System.Collections.Generic;

namespace BeasBusiness.Models.CustomField
{
    /// <summary>
    /// Physical column metadata exposed by the Custom Field Catalogue API.
    /// </summary>
    public sealed record CustomFieldColumnInfo
    {
        /// <summary>Physical column name in the generated ORM model.</summary>
        public required string Name { get; init; }

        /// <summary>Persisted data type surfaced to administrators.</summary>
        public required string DataType { get; init; }

        /// <summary>Raw database native type, such as nvarchar, numeric, datetime2 or varbinary.</summary>
        public string? NativeType { get; init; }

        /// <summary>Catalogue data types that may be saved for this column.</summary>
        public IReadOnlyList<string> AllowedDataTypes { get; init; } = global::System.Array.Empty<string>();

        /// <summary>Maximum length for string columns.</summary>
        public int? MaxLength { get; init; }

        /// <summary>True when the database allows null values.</summary>
        public bool Nullable { get; init; }

        /// <summary>True when the column is already mapped to a model property.</summary>
        public bool Mapped { get; init; }

        /// <summary>Property that reserves the column when Mapped is true.</summary>
        public string? MappedTo { get; init; }

        /// <summary>True when a catalogue field record references the column.</summary>
        public bool InUse { get; init; }

        /// <summary>Catalogue fields using the column.</summary>
        public string? UsedBy { get; init; }

        public string? LinkedTo { get; init; }

        /// <summary>True when the column can be selected for a new catalogue field.</summary>
        public bool Selectable => !Mapped && !InUse;
    }
}
