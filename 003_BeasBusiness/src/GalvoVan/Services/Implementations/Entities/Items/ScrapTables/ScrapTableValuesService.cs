/*
 * Reads, creates, updates and deletes single scrap table value rows through the injected
 * BeasDbContext, each row keyed by a scrap table code plus a From threshold. Reads run untracked.
 * Update and delete load the tracked row, change or remove it, and save with one SaveChangesAsync
 * call. Results go back as DTOs through the cached compiled ScrapTableMapper expression.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Mappings.Entities.Item.ScrapTable;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items.ScrapTables
{
    public class ScrapTableValuesService : IScrapTableValuesRepository
    {
        #region Fields

        private readonly BeasDbContext beasContext;

        #endregion Fields

        #region Constructors

        public ScrapTableValuesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        #endregion Constructors

        #region Methods

        #region Async

        /// <summary>
        /// Returns null instead of throwing when no row matches. From is compared by exact double
        /// equality, so a lookup for 10.0 finds only a stored 10.0, not 9.9999.
        /// </summary>
        public async Task<ScrapTableValueDto> GetByKeyAsync(string scrapTableCode, double from)
        {
            var dbEntity = await beasContext.ScrapTableValues
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ScrapTableCode == scrapTableCode
                                       && x.From == from);

            if (dbEntity == null)
                return null;

            return ScrapTableValueMapper.FromDbToDto.CompileCached().Invoke(dbEntity);
        }

        public async Task<ScrapTableValueDto> CreateAsync(ScrapTableValueDto dto, string currentUser)
        {
            // One captured time stamps both the created and the modified fields, so they are equal
            // on a new row.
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
                ModifiedUser = currentUser,
            };
            beasContext.ScrapTableValues.Add(dbEntity);

            await beasContext.SaveChangesAsync();
            return ScrapTableValueMapper.FromDbToDto.CompileCached().Invoke(dbEntity);
        }

        public async Task<ScrapTableValueDto> UpdateAsync(string scrapTableCode, double from, ScrapTableValueDto dto, string currentUser)
        {
            // From is part of the key and cannot be moved. For example, from = 10 with dto.From =
            // 15 throws here before the database is queried.
            if (dto.From != from)
                throw new ArgumentException("The start of a scrap range (From) cannot be changed.");

            // The row is loaded tracked, so the field assignments below are detected and written
            // by SaveChangesAsync.
            var dbEntity = await beasContext.ScrapTableValues
                .FirstOrDefaultAsync(x => x.ScrapTableCode == scrapTableCode && x.From == from);

            if (dbEntity == null)
                throw new EntityNotFoundException("SCRAP_TABLE_VALUE", scrapTableCode, from);

            // Only To, Quantity, Percent and the modified audit fields change. The code, From and
            // the creation audit stay as stored.
            dbEntity.To = dto.To;
            dbEntity.Quantity = dto.Quantity;
            dbEntity.Percent = dto.Percent;
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();
            return ScrapTableValueMapper.FromDbToDto.CompileCached().Invoke(dbEntity);
        }

        public async Task DeleteAsync(string scrapTableCode, double from)
        {
            var dbEntity = await beasContext.ScrapTableValues
                .FirstOrDefaultAsync(x => x.ScrapTableCode == scrapTableCode && x.From == from);

            if (dbEntity == null)
                throw new EntityNotFoundException("SCRAP_TABLE_VALUE", scrapTableCode, from);

            beasContext.ScrapTableValues.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        public async Task DeleteAllByScrapTableCodeAsync(string scrapTableCode)
        {
            var values = await beasContext.ScrapTableValues
                .Where(x => x.ScrapTableCode == scrapTableCode)
                .ToListAsync();

            // When the table has no rows, nothing is saved and no exception is raised. Unlike
            // DeleteAsync, an empty result is not an error here.
            if (values.Count > 0)
            {
                beasContext.ScrapTableValues.RemoveRange(values);
                await beasContext.SaveChangesAsync();
            }
        }

        #endregion Async

        #endregion Methods
    }
}
