/*
 * Manages scrap tables together with their ranges, which are ScrapTableValues rows keyed by table
 * code and From, through the injected BeasDbContext. Create and update first check that no From
 * appears twice. They then stage the table and range rows, commit them with a single
 * SaveChangesAsync, and return the stored state by calling GetByKeyAsync, which reloads the table
 * with its ranges sorted by From. Update replaces ranges only when a range list is submitted.
 * Delete refuses tables still referenced by items.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using BeasBusiness.Mappings.Entities.Item.ScrapTable;

namespace BeasBusiness.Services.Implementations.Entities.Items.ScrapTables
{
    public class ScrapTablesService : IScrapTablesRepository
    {
        /// <summary>
        /// Returns a deferred, untracked query, so callers can filter or page before it runs
        /// against the database.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Item.ScrapTable.ScrapTableDto> Get() => beasContext.ScrapTables.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.ScrapTable.ScrapTableMapper.FromDbToDto);
        #region Fields

        private readonly BeasDbContext beasContext;

        #endregion Fields

        #region Constructors

        public ScrapTablesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        #endregion Constructors

        #region Methods

        #region Async

        public async Task<ScrapTableDto> GetByKeyAsync(string code)
        {
            var dbEntity = await beasContext.ScrapTables
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
                return null;

            var dto = ScrapTableMapper.FromDbToDto.CompileCached().Invoke(dbEntity);

            // Ranges are read in a second query, ordered ascending by From. Rows stored as 25, 0,
            // 10 come back as 0, 10, 25.
            var ranges = await beasContext.ScrapTableValues
                .AsNoTracking()
                .Where(v => v.ScrapTableCode == code)
                .OrderBy(v => v.From)
                .ToListAsync();

            dto.Ranges = ranges.Select(ScrapTableMapper.RangeToDto).ToList();

            return dto;
        }

        public async Task<ScrapTableDto> CreateAsync(ScrapTableDto dto, string currentUser)
        {
            // The trimmed code is used for the duplicate check, the stored row and the final
            // reload alike.
            var code = dto.Code.Trim();

            if (await beasContext.ScrapTables.AnyAsync(x => x.Code == code))
                throw new AlreadyExistsException("SCRAP_TABLE", code);

            // Null Ranges is treated as an empty list, which creates a table with no ranges.
            var ranges = dto.Ranges ?? new List<ScrapTableRangeDto>();
            EnsureEachFromOnce(code, ranges);

            var now = DateTime.Now;

            var dbEntity = new ScrapTableDB
            {
                Code = code,
                Description = dto.Description,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser,
            };
            beasContext.ScrapTables.Add(dbEntity);

            foreach (var range in ranges)
                beasContext.ScrapTableValues.Add(NewRange(code, range, currentUser, now));

            // The table and all its ranges are committed in one save.
            await beasContext.SaveChangesAsync();
            // The result is re-read rather than built from the input, so it carries the stored,
            // sorted ranges.
            return await GetByKeyAsync(code);
        }

        public async Task<ScrapTableDto> UpdateAsync(string code, ScrapTableDto dto, string currentUser)
        {
            var dbEntity = await beasContext.ScrapTables.FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
                throw new EntityNotFoundException("SCRAP_TABLE", code);

            var now = DateTime.Now;
            dbEntity.Description = dto.Description;
            dbEntity.ModifiedTimestamp = now;
            dbEntity.ModifiedUser = currentUser;

            // Null Ranges leaves the stored ranges untouched. An empty list removes them all
            // through SyncRangesAsync.
            if (dto.Ranges != null)
            {
                EnsureEachFromOnce(code, dto.Ranges);
                await SyncRangesAsync(code, dto.Ranges, currentUser, now);
            }

            // The description change and all staged range changes are committed together.
            await beasContext.SaveChangesAsync();
            return await GetByKeyAsync(code);
        }

        public async Task DeleteAsync(string code)
        {
            var dbEntity = await beasContext.ScrapTables.FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
                throw new EntityNotFoundException("SCRAP_TABLE", code);

            // Any item still pointing at this code blocks deletion before anything is removed.
            if (await beasContext.Items.AnyAsync(i => i.ScrapTableCode == code))
                throw new EntityInUseException("SCRAP_TABLE", new object[] { code }, new[] { "ITEM" });

            var ranges = await beasContext.ScrapTableValues.Where(v => v.ScrapTableCode == code).ToListAsync();

            // Ranges are staged for removal together with the table, so one save deletes both.
            if (ranges.Count > 0)
                beasContext.ScrapTableValues.RemoveRange(ranges);

            beasContext.ScrapTables.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        // Synchronise the stored "From" ranges of a scrap table with the submitted set:
        // ranges hanging out of the submitted set are removed, new ones are added and
        // existing ones are updated in place.
        private async Task SyncRangesAsync(string code, List<ScrapTableRangeDto> submitted, string currentUser, DateTime now)
        {
            // These rows are tracked, so the removals and in-place edits below are written when
            // the caller saves.
            var existing = await beasContext.ScrapTableValues.Where(v => v.ScrapTableCode == code).ToListAsync();

            // Example: stored Froms {0, 10, 20} and submitted {10, 30}. Rows 0 and 20 are removed,
            // 10 is updated if its values differ, and 30 is added.
            var submittedFroms = submitted.Select(r => r.From).ToHashSet();

            // Remove ranges based on other froms
            beasContext.ScrapTableValues.RemoveRange(existing.Where(e => !submittedFroms.Contains(e.From)));

            foreach (var range in submitted)
            {
                // A linear search over the loaded rows, matched by exact From equality.
                var dbRange = existing.FirstOrDefault(e => e.From == range.From);

                if (dbRange == null)
                {
                    beasContext.ScrapTableValues.Add(NewRange(code, range, currentUser, now));
                    continue;
                }

                // Unchanged ranges are skipped, so their modified user and time are not bumped.
                if (dbRange.To == range.To && dbRange.Quantity == range.Quantity && dbRange.Percent == range.Percent)
                    continue;

                ScrapTableMapper.ApplyRangeFields(range, dbRange);
                dbRange.ModifiedTimestamp = now;
                dbRange.ModifiedUser = currentUser;
            }
        }

        // Builds a new ScrapTableValue row stamped with the creation audit fields.
        private static ScrapTableValueDB NewRange(string code, ScrapTableRangeDto range, string currentUser, DateTime now)
        {
            // From is set here because it is the key. The remaining range fields come from
            // ApplyRangeFields.
            var value = new ScrapTableValueDB
            {
                ScrapTableCode = code,
                From = range.From,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser,
            };
            ScrapTableMapper.ApplyRangeFields(range, value);
            return value;
        }

        // Ranges are keyed by their "From" threshold, so each value may appear only once.
        private static void EnsureEachFromOnce(string code, List<ScrapTableRangeDto> ranges)
        {
            // For Froms [0, 10, 10], the group for 10 has two entries, so the exception reports
            // key 10. An empty list passes.
            var duplicatedFrom = ranges
                .GroupBy(r => r.From)
                .FirstOrDefault(g => g.Count() > 1);

            if (duplicatedFrom != null)
                throw new AlreadyExistsException("SCRAP_TABLE_VALUE", code, duplicatedFrom.Key);
        }

        #endregion Async

        #endregion Methods
    }
}
