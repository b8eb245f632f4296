/*
 * Keeps menu presets; each is identified by a trimmed preset id and holds a name and a JSON
 * configuration. Reads use untracked queries. Upsert and delete look up a tracked row by the same
 * trimmed id. Deleting a preset also removes every assignment that points at it, in one save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Menu;
using BeasBusiness.Models.Menu;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Menu {
    public class MenuPresetsService : IMenuPresetsRepository {
        private readonly BeasDbContext beasContext;

        public MenuPresetsService(BeasDbContext beasContext)
            => this.beasContext = beasContext;

        public async Task<IReadOnlyList<MenuPresetDto>> GetAllAsync()
            => await beasContext.MenuPresets
                                .AsNoTracking()
                                .Select(MenuMappers.PresetFromDbToDto)
                                .ToListAsync();

        /// <summary>
        /// Returns null when no preset has the trimmed id. presetId itself must be non-null.
        /// </summary>
        public async Task<MenuPresetDto?> GetByIdAsync(string presetId) {
            var normalized = presetId.Trim();

            var dbEntity = await beasContext.MenuPresets
                                            .AsNoTracking()
                                            .FirstOrDefaultAsync(x => x.PresetId == normalized);

            return dbEntity is null
                 ? null
                 : MenuMappers.PresetFromDbToDto.CompileCached()(dbEntity);
        }

        public async Task<MenuPresetDto> UpsertAsync(string presetId, string name,
                                                     string configJson, string createdBy) {
            var normalized = presetId.Trim();

            var dbEntity = await beasContext.MenuPresets
                                            .FirstOrDefaultAsync(x => x.PresetId == normalized);

            // An update changes only Name, ConfigJson and Modified. CreatedBy is written only when
            // the row is first created, so the createdBy passed on a later call is ignored.
            if (dbEntity is not null) {
                dbEntity.Name = name;
                dbEntity.ConfigJson = configJson;
                dbEntity.Modified = DateTime.UtcNow;
            } else {
                dbEntity = new() {
                    PresetId = normalized,
                    Name = name,
                    ConfigJson = configJson,
                    CreatedBy = createdBy,
                    Modified = DateTime.UtcNow,
                };
                beasContext.MenuPresets.Add(dbEntity);
            }

            await beasContext.SaveChangesAsync();
            return MenuMappers.PresetFromDbToDto.CompileCached()(dbEntity);
        }

        public async Task DeleteAsync(string presetId) {
            var normalized = presetId.Trim();

            var dbEntity = await beasContext.MenuPresets
                                            .FirstOrDefaultAsync(x => x.PresetId == normalized);
            if (dbEntity is null)
                return;

            // This only stages the removal of the preset. The assignments that reference it are
            // queried and staged next, and the single SaveChangesAsync at the end writes both, so
            // no assignment is left pointing at the removed id. Matching uses the trimmed id,
            // which is the form the assignments service stores.
            beasContext.MenuPresets.Remove(dbEntity);

            var referencing = await beasContext.MenuAssignments
                                               .Where(a => a.PresetId == normalized)
                                               .ToListAsync();
            if (referencing.Count > 0) {
                beasContext.MenuAssignments.RemoveRange(referencing);
            }

            await beasContext.SaveChangesAsync();
        }
    }
}
