/*
 * Keeps menu presets keyed by a trimmed preset id, each with a name, an optional JSON
 * configuration and a creator. Lookup, upsert and delete all trim the id before matching, and
 * deleting a preset also removes every menu assignment whose preset id equals it.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Menu;
using BeasBusiness.Models.Menu;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Menu;

public class MenuPresetsService(BeasDbContext beasContext) : IMenuPresetsRepository
{
    public async Task<IReadOnlyList<MenuPresetDto>> GetAllAsync() =>
        await beasContext.MenuPresets.AsNoTracking()
            .Select(MenuMappers.PresetFromDbToDto)
            .ToListAsync();

    public async Task<MenuPresetDto?> GetByIdAsync(string presetId)
    {
        var normalized = presetId.Trim();
        var e = await beasContext.MenuPresets.AsNoTracking()
            .FirstOrDefaultAsync(x => x.PresetId == normalized);
        // The row is already loaded, so the compiled mapper runs in memory.
        return e is null ? null : MenuMappers.PresetFromDbToDto.Compile()(e);
    }

    public async Task<MenuPresetDto> UpsertAsync(string presetId, string name, string? configJson, string? createdBy)
    {
        var normalized = presetId.Trim();
        var dbEntity = await beasContext.MenuPresets
            .FirstOrDefaultAsync(x => x.PresetId == normalized);

        // On update CreatedBy keeps its first value, so createdBy only counts for new presets;
        // name and configJson are stored untrimmed, and a null configJson clears the stored
        // configuration.
        if (dbEntity is not null)
        {
            dbEntity.Name = name;
            dbEntity.ConfigJson = configJson;
            dbEntity.Modified = DateTime.UtcNow;
        }
        else
        {
            dbEntity = new MenuPresetDB
            {
                PresetId = normalized,
                Name = name,
                ConfigJson = configJson,
                CreatedBy = createdBy,
                Modified = DateTime.UtcNow,
            };
            beasContext.MenuPresets.Add(dbEntity);
        }

        await beasContext.SaveChangesAsync();
        return MenuMappers.PresetFromDbToDto.Compile()(dbEntity);
    }

    public async Task DeleteAsync(string presetId)
    {
        var normalized = presetId.Trim();
        var dbEntity = await beasContext.MenuPresets
            .FirstOrDefaultAsync(x => x.PresetId == normalized);

        // An unknown id returns without touching any assignments.
        if (dbEntity is null)
            return;

        // The preset and its assignments are removed in the one SaveChangesAsync call below.
        beasContext.MenuPresets.Remove(dbEntity);

        var assignments = await beasContext.MenuAssignments
            .Where(a => a.PresetId == normalized)
            .ToListAsync();
        if (assignments.Count > 0)
            beasContext.MenuAssignments.RemoveRange(assignments);

        await beasContext.SaveChangesAsync();
    }
}
