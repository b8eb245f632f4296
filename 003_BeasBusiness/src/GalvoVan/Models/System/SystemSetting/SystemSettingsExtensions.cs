using System.Collections.Generic;

namespace BeasBusiness.Models.System.SystemSetting;

/// <summary>
/// Typed reads over the empty-when-unset string convention of
/// BEAS_SYSTEMSETTINGS — the semantic view alongside the column facts in
/// <c>ColumnMetadata.cs</c>.
/// </summary>
public static class SystemSettingsExtensions
{
    /// <summary>
    /// A positive integer setting; the fallback when unset, empty, or
    /// non-positive.
    /// </summary>
    public static int Int(this IReadOnlyDictionary<string, string> settings, string variableId, int fallback)
        => settings.TryGetValue(variableId, out var raw)
           && int.TryParse(raw, out var parsed) && parsed > 0
            ? parsed
            : fallback;

    /// <summary>
    /// An optional string setting; null when unset.
    /// </summary>
    public static string? String(this IReadOnlyDictionary<string, string> settings, string variableId)
        => settings.TryGetValue(variableId, out var value) ? value : null;
}
