/*
 * Declares storage of menu presets by string id, each with a name and configuration JSON.
 * UpsertAsync covers both create and update, and createdBy may be null.
 */
using BeasBusiness.Models.Menu;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMenuPresetsRepository
{
    Task<IReadOnlyList<MenuPresetDto>> GetAllAsync();
    Task<MenuPresetDto?> GetByIdAsync(string presetId);
    Task<MenuPresetDto> UpsertAsync(string presetId, string name, string configJson, string? createdBy);
    Task DeleteAsync(string presetId);
}
