namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

/// <summary>
/// Reads a module <c>QcOrder</c>'s one-character marker fields. They may be stored
/// space-padded, so the value is trimmed first.
/// </summary>
internal static class QcOrderFlags
{
    /// <summary>
    /// Whether a <c>QcOrders_ClosedFlag</c> value counts as closed: either <c>"J"</c> or
    /// <c>"Y"</c> is accepted.
    /// </summary>
    internal static bool IsClosed(string? closedFlag)
    {
        // A null flag becomes empty and a padded "J " becomes "J", so neither null nor padding
        // throws or misreads.
        string value = (closedFlag ?? "").Trim();
        // Any other value, including empty, counts as open.
        return value is "J" or "Y";
    }
}
