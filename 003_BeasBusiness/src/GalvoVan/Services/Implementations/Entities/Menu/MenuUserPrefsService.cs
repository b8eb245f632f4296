/*
 * Stores one JSON override per user, keyed by the trimmed user code, and supports read, upsert and
 * delete. Reads are untracked and return null for an unknown user. Upsert and delete first find a
 * tracked row, so SaveChangesAsync writes the update or removal.
 */
using System;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Menu;
using BeasBusiness.Models.Menu;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Menu {
    public class MenuUserPrefsService : IMenuUserPrefsRepository {
        private readonly BeasDbContext beasContext;

        public MenuUserPrefsService(BeasDbContext beasContext)
            => this.beasContext = beasContext;

        public async Task<MenuUserPrefDto?> GetByUserAsync(string userCode) {
            var normalized = userCode.Trim();

            var dbEntity = await beasContext.MenuUserPrefs
                                            .AsNoTracking()
                                            .FirstOrDefaultAsync(x => x.UserCode == normalized);

            return dbEntity is null
                 ? null
                 : MenuMappers.UserPrefFromDbToDto.CompileCached()(dbEntity);
        }

        /// <summary>
        /// For an existing row, only OverrideJson and Modified are replaced. The JSON is stored as
        /// given and is not checked.
        /// </summary>
        public async Task<MenuUserPrefDto> UpsertAsync(string userCode, string overrideJson) {
            var normalized = userCode.Trim();

            var dbEntity = await beasContext.MenuUserPrefs
                                            .FirstOrDefaultAsync(x => x.UserCode == normalized);

            if (dbEntity is not null) {
                dbEntity.OverrideJson = overrideJson;
                dbEntity.Modified = DateTime.UtcNow;
            } else {
                dbEntity = new() {
                    UserCode = normalized,
                    OverrideJson = overrideJson,
                    Modified = DateTime.UtcNow,
                };
                beasContext.MenuUserPrefs.Add(dbEntity);
            }

            await beasContext.SaveChangesAsync();
            // Mapped with the same expression that reads use, so both return the same DTO shape.
            return MenuMappers.UserPrefFromDbToDto.CompileCached()(dbEntity);
        }

        public async Task DeleteByUserAsync(string userCode) {
            var normalized = userCode.Trim();

            var dbEntity = await beasContext.MenuUserPrefs
                                            .FirstOrDefaultAsync(x => x.UserCode == normalized);
            // If the user has no row there is nothing to delete, so the method returns without
            // error.
            if (dbEntity is null)
                return;

            beasContext.MenuUserPrefs.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
