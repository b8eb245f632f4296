using BeasBusiness.Models.System.SystemSetting;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// Reads and persists system settings.
/// </summary>
public interface ISystemSettingsRepository
{
    /// <summary>
    /// Returns the rows matching <paramref name="variableIds"/>. Missing variable ids are simply
    /// absent from the result.
    /// </summary>
    /// <param name="user">Optional user filter; pass null for system-wide reads.</param>
    Task<IReadOnlyList<SystemSettingDto>> GetAsync(IReadOnlyCollection<string> variableIds, string? user = null);

    /// <summary>
    /// Convenience: same as <see cref="GetAsync"/> but flattened to a variable_id → variable_value
    /// dictionary.
    /// </summary>
    Task<IReadOnlyDictionary<string, string>> GetMapAsync(IReadOnlyCollection<string> variableIds, string? user = null);

    /// <summary>
    /// Inserts/updates each setting and returns what was written.
    /// <paramref name="user"/> is the user code stamped on the row.
    /// </summary>
    Task<IReadOnlyList<SystemSettingDto>> SaveAsync(IReadOnlyCollection<SystemSettingWriteDto> settings, string user);
}
