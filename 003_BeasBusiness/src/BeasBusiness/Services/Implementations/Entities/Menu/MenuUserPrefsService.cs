/*
 * Stores one menu override per user code and lets callers read it, insert or replace it, and
 * delete it. Every method trims the user code first, so lookups and stored values agree.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Menu;
using BeasBusiness.Models.Menu;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Menu
{
    public class MenuUserPrefsService : IMenuUserPrefsRepository
    {
        private readonly BeasDbContext beasContext;
        public MenuUserPrefsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<MenuUserPrefDto?> GetByUserAsync(string userCode)
        {
            string normalizedUserCode = userCode.Trim();

            MenuUserPrefDB? prefDB = await beasContext.MenuUserPrefs
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.UserCode == normalizedUserCode);

            // Returns null when the user has no stored preference rather than throwing.
            return prefDB is null
                ? null
                : MenuMappers.UserPrefFromDbToDto.Compile().Invoke(prefDB);
        }

        /// <summary>
        /// Looks the row up with tracking so an existing row is updated in place; otherwise a new
        /// row is added. In both cases Modified is set to the current UTC time and overrideJson is
        /// stored as given, so passing null clears a previous override rather than deleting the
        /// row.
        /// </summary>
        public async Task<MenuUserPrefDto> UpsertAsync(
            string userCode,
            string? overrideJson)
        {
            string normalizedUserCode = userCode.Trim();

            MenuUserPrefDB? dbEntity = await beasContext.MenuUserPrefs
                .FirstOrDefaultAsync(x => x.UserCode == normalizedUserCode);

            if (dbEntity != null)
            {
                dbEntity.OverrideJson = overrideJson;
                dbEntity.Modified = DateTime.UtcNow;
            }
            else
            {
                dbEntity = new MenuUserPrefDB
                {
                    UserCode = normalizedUserCode,
                    OverrideJson = overrideJson,
                    Modified = DateTime.UtcNow,
                };

                beasContext.MenuUserPrefs.Add(dbEntity);
            }

            await beasContext.SaveChangesAsync();

            return MenuMappers.UserPrefFromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task DeleteByUserAsync(string userCode)
        {
            string normalizedUserCode = userCode.Trim();

            MenuUserPrefDB? prefDB = await beasContext.MenuUserPrefs
                .FirstOrDefaultAsync(x => x.UserCode == normalizedUserCode);

            // Deleting a missing preference does nothing, so calling this twice has the same
            // effect as calling it once.
            if (prefDB is null)
            {
                return;
            }

            beasContext.MenuUserPrefs.Remove(prefDB);
            await beasContext.SaveChangesAsync();
        }
    }
}
