/*
 * Maintains the rows of scrap tables, each identified by its scrap table code together with its
 * From value. Get exposes an untracked, mapped query for callers to filter. The other methods load
 * single rows by the two-part key, write them through beasContext and save at once.
 * DeleteAllByScrapTableCodeAsync clears every row of one table and does nothing when there are
 * none.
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

namespace BeasBusiness.Services.Implementations.Entities.Items.ScrapTables
{
    public class ScrapTableValuesService : IScrapTableValuesRepository
    {
        /// <summary>
        /// Projection happens inside the query through the mapper expression, so nothing it returns
        /// is tracked and changing a returned DTO does not touch the database.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Item.ScrapTable.ScrapTableValueDto> Get() => beasContext.ScrapTableValues.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.ScrapTable.ScrapTableValueMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public ScrapTableValuesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// From is a double compared with exact equality, so the caller must pass the stored value
        /// itself: 10.0 matches a stored 10, but 9.9999 does not.
        /// </summary>
        public async Task<ScrapTableValueDto?> GetByKeyAsync(string scrapTableCode, double from)
        {
            var result = await beasContext.ScrapTableValues
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ScrapTableCode == scrapTableCode && x.From == from);
            if (result == null)
                return null;
            return ScrapTableValueMapper.FromDbToDto.Compile().Invoke(result);
        }

        public async Task<ScrapTableValueDto> CreateAsync(ScrapTableValueDto dto, string currentUser)
        {
            var now = DateTime.Now;
            var dbEntity = new ScrapTableValueDB
            {
                ScrapTableCode = dto.ScrapTableCode.Trim(),
                From = dto.From,
                To = dto.To,
                Quantity = dto.Quantity,
                Percent = dto.Percent,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            beasContext.ScrapTableValues.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            return ScrapTableValueMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task<ScrapTableValueDto> UpdateAsync(string scrapTableCode, double from, ScrapTableValueDto dto, string currentUser)
        {
            var dbEntity = await beasContext.ScrapTableValues
                .FirstOrDefaultAsync(x => x.ScrapTableCode == scrapTableCode && x.From == from);

            if (dbEntity == null)
                throw new KeyNotFoundException($"ScrapTableValue with code '{scrapTableCode}' and from '{from}' not found.");

            // Only To, Quantity and Percent change and the key fields stay as they were, so moving
            // a row to another From requires deleting it and creating it again.
            dbEntity.To = dto.To;
            dbEntity.Quantity = dto.Quantity;
            dbEntity.Percent = dto.Percent;
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return ScrapTableValueMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task DeleteAsync(string scrapTableCode, double from)
        {
            var dbEntity = await beasContext.ScrapTableValues
                .FirstOrDefaultAsync(x => x.ScrapTableCode == scrapTableCode && x.From == from);

            if (dbEntity == null)
                throw new KeyNotFoundException($"ScrapTableValue with code '{scrapTableCode}' and from '{from}' not found.");

            beasContext.ScrapTableValues.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        public async Task DeleteAllByScrapTableCodeAsync(string scrapTableCode)
        {
            var values = await beasContext.ScrapTableValues
                .Where(x => x.ScrapTableCode == scrapTableCode)
                .ToListAsync();

            // Saving is skipped when no rows match, so an unknown code simply does nothing instead
            // of throwing.
            if (values.Count > 0)
            {
                beasContext.ScrapTableValues.RemoveRange(values);
                await beasContext.SaveChangesAsync();
            }
        }
    }
}
