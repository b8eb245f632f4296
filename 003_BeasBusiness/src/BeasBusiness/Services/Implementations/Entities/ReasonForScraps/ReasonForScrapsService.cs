/*
 * Reads and maintains scrap reason rows in BeasDbContext, keyed by ScrapId. Get exposes an
 * untracked query projected through the mapper expression, so callers can filter or page before it
 * runs. The single-row methods map with a compiled copy of that same expression. CreateAsync fills
 * audit fields and defaults, UpdateAsync overwrites the editable fields of a tracked row, and
 * DeleteAsync removes one, each write ending in SaveChangesAsync on the shared context.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ReasonForScrap;
using BeasBusiness.Models.ReasonForScrap;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ReasonForScraps
{
    public class ReasonForScrapsService : IReasonForScrapsRepository
    {
        /// <summary>
        /// Select receives the mapper as an expression rather than a delegate, so EF Core can
        /// translate the projection into the query instead of loading whole entities.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.ReasonForScrap.ReasonForScrapDto> Get() => beasContext.ReasonForScraps.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.ReasonForScrap.ReasonForScrapMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public ReasonForScrapsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<ReasonForScrapDto?> GetByKeyAsync(string scrapId)
        {
            // The key is matched as given, without the trim CreateAsync applies to new keys.
            var dto = await beasContext.ReasonForScraps
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ScrapId == scrapId);

            // CompileCached turns the mapper expression into a delegate that is applied to the
            // loaded row; null is returned when no row matches.
            return dto is null
                ? null
                : ExpressionCompileCache.CompileCached(ReasonForScrapMapper.FromDbToDto).Invoke(dto);
        }

        public async Task<ReasonForScrapDto> CreateAsync(ReasonForScrapDto dto, string currentUser)
        {
            // Trimming here means " S1 " is both checked for duplicates and stored as "S1".
            var scrapId = dto.ScrapId.Trim();

            if (await beasContext.ReasonForScraps.AnyAsync(x => x.ScrapId == scrapId))
            {
                throw new AlreadyExistsException("SCRAP_REASON", scrapId);
            }

            // One timestamp feeds both the created and modified fields, so a new row starts with
            // them equal; DateTime.Now is local server time.
            var now = DateTime.Now;
            // Nullable flags fall back to defaults, Active and CheckQuantity to 1 and
            // LockDescription to 0, while the other fields are copied as given.
            var dbEntity = new ReasonForScrapDB
            {
                ScrapId = scrapId,
                Description = dto.Description,
                Active = dto.Active ?? 1,
                LockDescription = dto.LockDescription ?? 0,
                CheckQuantity = dto.CheckQuantity ?? 1,
                FilterProductionType = dto.FilterProductionType,
                FilterResourceId = dto.FilterResourceId,
                FilterPersonId = dto.FilterPersonId,
                BitmapName = dto.BitmapName,
                Color = dto.Color,
                UDF1 = dto.UDF1,
                UDF2 = dto.UDF2,
                UDF3 = dto.UDF3,
                UDF4 = dto.UDF4,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };
            beasContext.ReasonForScraps.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            return ExpressionCompileCache.CompileCached(ReasonForScrapMapper.FromDbToDto).Invoke(dbEntity);
        }

        public async Task<ReasonForScrapDto> UpdateAsync(string scrapId, ReasonForScrapDto dto, string currentUser)
        {
            // Loaded with tracking so that the field assignments below are detected and written by
            // SaveChangesAsync.
            var dbEntity = await beasContext.ReasonForScraps
                .FirstOrDefaultAsync(x => x.ScrapId == scrapId);

            if (dbEntity == null)
            {
                throw new EntityNotFoundException("SCRAP_REASON", scrapId);
            }

            dbEntity.Description = dto.Description;
            // Values are copied as given, so a null Active, LockDescription or CheckQuantity is
            // stored as null rather than defaulted as in CreateAsync; ScrapId and the created
            // fields keep their stored values.
            dbEntity.Active = dto.Active;
            dbEntity.LockDescription = dto.LockDescription;
            dbEntity.CheckQuantity = dto.CheckQuantity;
            dbEntity.FilterProductionType = dto.FilterProductionType;
            dbEntity.FilterResourceId = dto.FilterResourceId;
            dbEntity.FilterPersonId = dto.FilterPersonId;
            dbEntity.BitmapName = dto.BitmapName;
            dbEntity.Color = dto.Color;
            dbEntity.UDF1 = dto.UDF1;
            dbEntity.UDF2 = dto.UDF2;
            dbEntity.UDF3 = dto.UDF3;
            dbEntity.UDF4 = dto.UDF4;
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return ExpressionCompileCache.CompileCached(ReasonForScrapMapper.FromDbToDto).Invoke(dbEntity);
        }

        public async Task DeleteAsync(string scrapId)
        {
            // Looks the row up by exact key and throws EntityNotFoundException when nothing
            // matches, so deleting the same key a second time fails.
            var dbEntity = await beasContext.ReasonForScraps
                .FirstOrDefaultAsync(x => x.ScrapId == scrapId);

            if (dbEntity == null)
            {
                throw new EntityNotFoundException("SCRAP_REASON", scrapId);
            }

            beasContext.ReasonForScraps.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
