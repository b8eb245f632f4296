/*
 * Loads all presets or one by id, upserts one together with its configuration JSON, or deletes it
 * by id.
 */
using BeasBusiness.Models.Menu;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Repository for menu presets (<c>MKQ_MENU_PRESET</c>).</summary>
public interface IMenuPresetsRepository
{
    Task<IReadOnlyList<MenuPresetDto>> GetAllAsync();
    Task<MenuPresetDto?> GetByIdAsync(string presetId);
    /// <summary>
    /// The name may be null; the configuration JSON and creator are non-nullable strings.
    /// </summary>
    Task<MenuPresetDto?> UpsertAsync(string presetId, string? name, string configJson, string createdBy);
    Task DeleteAsync(string presetId);
}
