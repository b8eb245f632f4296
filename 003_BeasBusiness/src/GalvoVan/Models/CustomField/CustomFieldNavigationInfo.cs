using System.Collections.Generic;

namespace BeasBusiness.Models.CustomField
{
    /// <summary>
    /// Navigation metadata exposed by the Custom Field Catalogue API.
    /// </summary>
    public sealed record CustomFieldNavigationInfo
    {
        /// <summary>Navigation property name on the source entity.</summary>
        public required string Name { get; init; }

        /// <summary>Source entity exposed through the navigation.</summary>
        public required string TargetEntity { get; init; }

        /// <summary>True when the navigation returns a collection.</summary>
        public bool IsCollection { get; init; }

        /// <summary>Columns on the target entity that may be used by formulas.</summary>
        public IReadOnlyList<CustomFieldColumnInfo> Columns { get; init; } = global::System.Array.Empty<CustomFieldColumnInfo>();
    }
}
