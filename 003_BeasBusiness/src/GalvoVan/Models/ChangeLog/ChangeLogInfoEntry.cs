using System.Diagnostics.CodeAnalysis;

namespace BeasBusiness.Models.ChangeLog;

/// <summary>
/// Describes a single change to an entity for the change log.
/// </summary>
/// <remarks>
/// This type is immutable: values are set via initializers or <c>with</c> expressions, never by mutation.
/// 
/// This record uses the term "Identifier" instead of "ID".
/// </remarks>
public sealed record ChangeLogInfoEntry
{
    /// <summary>Category/module name, e.g. "Calculation Schema" or "Material Valuation".</summary>
    required public string Type { get; init; }

    /// <summary>Secondary type information of the changed entity.</summary>
    required public string Type2 { get; init; }

    /// <summary>Identifier of the primary entity.</summary>
    required public string Identifier1 { get; init; }

    /// <summary>Secondary identifier, or "." if none.</summary>
    public string Identifier2 { get; init; } = ".";

    /// <summary>Tertiary identifier, or "." if none.</summary>
    public string Identifier3 { get; init; } = ".";

    /// <summary>Note describing the change.</summary>
    required public string Note { get; init; }

    /// <summary>Reason for the change.</summary>
    public string Reason { get; init; } = string.Empty;

    /// <summary>User who made the change.</summary>
    required public string User { get; init; }

    /// <summary>Origin (source) of the change.</summary>
    required public string OriginDetail { get; init; }
}
