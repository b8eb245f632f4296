using GalvoVan.Data;
using GalvoVan.Models.Item.ScrapTable;
using GalvoVan.Others.Exceptions;
using GalvoVan.Services.Repositories.Entities;
using GalvoVan.Mappings.Entities.Item.ScrapTable;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.Items.ScrapTables
{
    /// <summary>
    /// Service for single scrap ranges, addressed by table code and "From".
    /// </summary>
    public class ScrapTableValuesService : IScrapTableValuesRepository
    {
        #region Fields

        private readonly BriletroDbContext briletroContext;

        #endregion Fields

        #region Constructors

        public ScrapTableValuesService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }

        #endregion Constructors

        #region Methods

        #region Async

        /// <summary>
        /// The "From" lookup uses exact double equality, so the value must match the stored one bit
        /// for bit.
        /// </summary>
        public async Task<ScrapTableValueDto> GetByKeyAsync(string scrapTableCode, double from)
        {
            var dbEntity = await briletroContext.ScrapTableValues
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ScrapTableCode == scrapTableCode
                                       && x.From == from);

            if (dbEntity == null)
                return null;

            return ScrapTableValueMapper.FromDbToDto.CompileCached().Invoke(dbEntity);
        }

        public async Task<ScrapTableValueDto> CreateAsync(ScrapTableValueDto dto, string currentUser)
        {
            // Unlike the table service, this does not check for an existing range with the same
            // "From" or for duplicates before saving.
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
            briletroContext.ScrapTableValues.Add(dbEntity);

            await briletroContext.SaveChangesAsync();
            return ScrapTableValueMapper.FromDbToDto.CompileCached().Invoke(dbEntity);
        }

        public async Task<ScrapTableValueDto> UpdateAsync(string scrapTableCode, double from, ScrapTableValueDto dto, string currentUser)
        {
            // "From" is part of the key, so a different start has to be deleted and created as a
            // new range.
            if (dto.From != from)
                throw new ArgumentException("The start of a scrap range (From) cannot be changed.");

            var dbEntity = await briletroContext.ScrapTableValues
                .FirstOrDefaultAsync(x => x.ScrapTableCode == scrapTableCode && x.From == from);

            if (dbEntity == null)
                throw new EntityNotFoundException("SCRAP_TABLE_VALUE", scrapTableCode, from);

            dbEntity.To = dto.To;
            dbEntity.Quantity = dto.Quantity;
            dbEntity.Percent = dto.Percent;
            // Only the modified stamp changes; the created fields keep their original values.
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await briletroContext.SaveChangesAsync();
            return ScrapTableValueMapper.FromDbToDto.CompileCached().Invoke(dbEntity);
        }

        public async Task DeleteAsync(string scrapTableCode, double from)
        {
            var dbEntity = await briletroContext.ScrapTableValues
                .FirstOrDefaultAsync(x => x.ScrapTableCode == scrapTableCode && x.From == from);

            if (dbEntity == null)
                throw new EntityNotFoundException("SCRAP_TABLE_VALUE", scrapTableCode, from);

            briletroContext.ScrapTableValues.Remove(dbEntity);
            await briletroContext.SaveChangesAsync();
        }

        public async Task DeleteAllByScrapTableCodeAsync(string scrapTableCode)
        {
            var values = await briletroContext.ScrapTableValues
                .Where(x => x.ScrapTableCode == scrapTableCode)
                .ToListAsync();

            // Skips the save when the table has no ranges, so an empty table is not an error.
            if (values.Count > 0)
            {
                briletroContext.ScrapTableValues.RemoveRange(values);
                await briletroContext.SaveChangesAsync();
            }
        }

        #endregion Async

        #endregion Methods
    }
}
