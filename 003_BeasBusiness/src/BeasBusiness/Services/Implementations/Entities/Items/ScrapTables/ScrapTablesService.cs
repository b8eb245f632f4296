/*
 * Manages scrap table headers in beasContext: lookup by code, create, description update and
 * delete, each returned as a DTO from the compiled ScrapTableMapper.FromDbToDto. Deletion checks
 * that the table exists and that no item references it through ScrapTableCode. It then removes the
 * table together with its ScrapTableValues rows.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Mappings.Entities.Item.ScrapTable;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using BeasBusiness.Models.Item;

namespace BeasBusiness.Services.Implementations.Entities.Items.ScrapTables
{
    public class ScrapTablesService : IScrapTablesRepository
    {
        private readonly BeasDbContext beasContext;

        public ScrapTablesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Returns null for an unknown code, whereas update and delete throw KeyNotFoundException
        /// instead.
        /// </summary>
        public async Task<ScrapTableDto?> GetByKeyAsync(string code)
        {
            var result = await beasContext.ScrapTables
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Code == code);
            if (result == null)
                return null;
            return ScrapTableMapper.FromDbToDto.Compile().Invoke(result);
        }

        public async Task<ScrapTableDto> CreateAsync(ScrapTableDto dto, string currentUser)
        {
            var now = DateTime.Now;
            // Only Code is trimmed. The created and modified stamps share one DateTime.Now value
            // and the caller's user name.
            var dbEntity = new ScrapTableDB
            {
                Code = dto.Code.Trim(),
                Description = dto.Description,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            beasContext.ScrapTables.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            return ScrapTableMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task<ScrapTableDto> UpdateAsync(string code, ScrapTableDto dto, string currentUser)
        {
            var dbEntity = await beasContext.ScrapTables
                .FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
                throw new KeyNotFoundException($"ScrapTable with code '{code}' not found.");

            // Only the description and the modification stamps are written, and the code, being
            // the key, never changes.
            dbEntity.Description = dto.Description;
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return ScrapTableMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task DeleteAsync(string code)
        {
            var dbEntity = await beasContext.ScrapTables
                .FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
                throw new KeyNotFoundException($"ScrapTable with code '{code}' not found.");

            // The usage check runs before any rows are marked for removal, so a table still
            // referenced by items leaves both the header and its values untouched.
            var isUsedByItem = await beasContext.Items
                .AnyAsync(i => i.ScrapTableCode == code);

            if (isUsedByItem)
                throw new InvalidOperationException($"Cannot delete: scrap table '{code}' is used by items.");

            // Load and eagerly delete child values
            var values = await beasContext.ScrapTableValues
                .Where(v => v.ScrapTableCode == code)
                .ToListAsync();

            if (values.Count > 0)
                beasContext.ScrapTableValues.RemoveRange(values);

            beasContext.ScrapTables.Remove(dbEntity);

            // A single SaveChangesAsync call submits the removal of the child values and of the
            // header together.
            await beasContext.SaveChangesAsync();
        }
    }
}
