using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.System.SystemSetting;

// ─── Proposal / DTO classes ───────────────────────────────────────────────────

public class SystemSettingDto
{
    public required string VariableId { get; set; }
    public string? Value { get; set; }
}

public class SystemSettingsRequestDto
{
    /// <summary>
    /// Required plus MinLength(1) rejects both a missing list and an empty list during model
    /// validation.
    /// </summary>
    [Required]
    [MinLength(1)]
    public required List<string> VariableIds { get; set; }

    /// <summary>
    /// Optional. When null, no user is named for the lookup.
    /// </summary>
    public string? User { get; set; }
}

// ─── Extensions methods ───────────────────────────────────────────────────────

public static class SystemSettingsExtensions
{
    /// <summary>
    /// Retrieves a positive integer value from the settings dictionary, returning a fallback if absent, invalid or not positive.
    /// </summary>
    public static int Int(this IReadOnlyDictionary<string, string> settings, string variableId, int fallback) =>
        settings.TryGetValue(variableId, out var s) && int.TryParse(s, out var v) && v > 0 ? v : fallback;

    /// <summary>
    /// Retrieves a string value from the settings dictionary, returning null if absent.
    /// </summary>
    public static string? String(this IReadOnlyDictionary<string, string> settings, string variableId) =>
        settings.TryGetValue(variableId, out var s) ? s : null;
}
