using BeasBusiness.Models.System.SystemSetting;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// Effective settings, with per-user overrides layered over the global values.
/// </summary>
public interface ISystemSettingsRepository
{
    /// <summary>
    /// Returns the effective setting value for each ID.
    /// When <paramref name="user"/> is supplied, per-user overrides replace globals.
    /// IDs not in the variables table are silently skipped.
    /// </summary>
    Task<IReadOnlyList<SystemSettingDto>> GetAsync(
        IReadOnlyCollection<string> variableIds,
        string? user = null);

    /// <summary>
    /// Convenience: returns { VariableId → effective value } dictionary.
    /// Missing IDs are absent from the result.
    /// </summary>
    Task<IReadOnlyDictionary<string, string>> GetMapAsync(
        IReadOnlyCollection<string> variableIds,
        string? user = null);
}
