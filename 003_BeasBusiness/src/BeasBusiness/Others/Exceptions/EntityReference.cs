using System.Globalization;

namespace BeasBusiness.Others.Exceptions;

/// <summary>
/// Names a record by its entity and the parts of its key.
/// </summary>
public sealed record EntityReference(string Entity, IReadOnlyList<object?> Key)
{
    /// <summary>The non-empty key parts, trimmed and joined with " / ".</summary>
    public string KeyText => string.Join(" / ", Key
        .Select(value => Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim())
        .Where(text => !string.IsNullOrEmpty(text)));

    public override string ToString()
    {
        // An entity named "work_order" is shown as "Work order 'A / 10'" when its key parts are
        // "A" and 10.
        string entityName = Entity.Replace('_', ' ').ToLowerInvariant();
        // An empty Entity throws here when index 0 is read.
        return $"{char.ToUpperInvariant(entityName[0])}{entityName.Substring(1)} '{KeyText}'";
    }
}
