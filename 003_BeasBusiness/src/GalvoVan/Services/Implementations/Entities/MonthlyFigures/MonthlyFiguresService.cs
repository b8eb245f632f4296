/*
 * Serves monthly figure rows keyed by personnel id, year and month, enriched with names, group and
 * cost-centre ids from the personnel table. Ids are compared trimmed on both sides through
 * MonthKey, BuildQuery and BuildPersonQuery, so padded stored ids still match. Writes go through a
 * domain object for validation. Update and delete also ask PayrollLockGuard whether the month is
 * locked. Each write reloads the row through GetByKeyAsync, so the returned DTO carries the person
 * details.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.MonthlyFigures;
using BeasBusiness.Models.MonthlyFigures;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Implementations.Entities.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.MonthlyFigures
{
    public class MonthlyFiguresService : IMonthlyFiguresRepository
    {

    public IQueryable<MonthlyFiguresDto> Get()
    {   
        // Rebuild monthly outlines using the person's name
        // and client org from PERSONNEL. Materialised as a dictionary
        // keyed by the trimmed PERS_ID so each MonthlyFigures row is O(1)
        var persByKey = PersonInfoByKey();

        // AsEnumerable loads the whole table into memory before the person join. Any filter a
        // caller adds to the returned queryable therefore runs in memory, not in the database.
        return beasContext.MonthlyFigures
            .AsNoTracking()
            .AsEnumerable()
            .Select(db =>
            {
                // A row whose person is missing still comes back, with null name, group and
                // cost-centre fields.
                persByKey.TryGetValue(db.PersId.Trim(), out var person);
                return MonthlyFiguresMapper.ToDto(
                    db,
                    person?.Name1,
                    person?.Name2,
                    person?.Name3,
                    person?.PersgrpId,
                    person?.KststId);
            })
            .AsQueryable();
    }
        private readonly BeasDbContext beasContext;

        public MonthlyFiguresService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public IQueryable<MonthlyFiguresDto> Get(string persId)
        {
            string trimmedPersId = persId.Trim();
            // All rows share one person id, so the person is looked up once rather than per row.
            PersonRef? person = PersonInfo(trimmedPersId);

            return BuildQuery(trimmedPersId).AsEnumerable().Select(db =>
                MonthlyFiguresMapper.ToDto(db, person?.Name1, person?.Name2, person?.Name3, person?.PersgrpId, person?.KststId)).AsQueryable();
        }

        public async Task<MonthlyFiguresDto?> GetByKeyAsync(string persId, int jahr, int monat)
        {
            // Trimming here lets callers pass padded ids, such as the untrimmed keys SetLockAsync
            // forwards.
            string trimmedPersId = persId.Trim();
            MonthlyFiguresDB? dbEntity = await beasContext.MonthlyFigures.AsNoTracking().FirstOrDefaultAsync(MonthKey(trimmedPersId, jahr, monat));
            if (dbEntity == null)
            {
                return null;
            }
            // The person query runs only after a row is found, which saves a round trip on a miss.
            PersonRef? person = PersonInfo(trimmedPersId);
            return MonthlyFiguresMapper.ToDto(dbEntity, person?.Name1, person?.Name2, person?.Name3, person?.PersgrpId, person?.KststId);
        }

        public async Task<MonthlyFiguresDto> CreateAsync(MonthlyFiguresDto dto, string currentUser)
        {
            // Checks run in order: domain validation, then the personnel must exist, then no row
            // may already hold the same person and month. Blank figures are zeroed only after all
            // checks pass.
            MonthlyFiguresDomain domainEntity = MonthlyFiguresMapper.FromDtoToDomain(dto);
            domainEntity.Validate();

            if (!await BuildPersonQuery(domainEntity.PersId).AnyAsync())
            {
                throw new ValidationException($"Personnel '{domainEntity.PersId}' does not exist.");
            }
            if (await beasContext.MonthlyFigures.AsNoTracking().AnyAsync(MonthKey(domainEntity.PersId, domainEntity.Jahr, domainEntity.Monat)))
            {
                throw new InvalidOperationException($"Monthly figures for {domainEntity.PersId} {domainEntity.Monat}/{domainEntity.Jahr} already exist.");
            }

            domainEntity.DefaultBlankFiguresToZero();
            DateTime now = DateTime.Now;
            MonthlyFiguresDB dbEntity = new MonthlyFiguresDB
            {
                PersId = domainEntity.PersId,
                Jahr = domainEntity.Jahr,
                Monat = domainEntity.Monat,
                Locked = 0,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };
            MonthlyFiguresMapper.ApplyFields(domainEntity, dbEntity);

            beasContext.MonthlyFigures.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            // Re-read so the result includes the person fields. The null-forgiving operator relies
            // on the row just saved.
            return (await GetByKeyAsync(domainEntity.PersId, domainEntity.Jahr, domainEntity.Monat))!;
        }

        public async Task<MonthlyFiguresDto> UpdateAsync(string persId, int jahr, int monat, MonthlyFiguresDto dto, string currentUser)
        {
            string trimmedPersId = persId.Trim();
            // The not-found check comes before the lock check, so a missing row reports not-found
            // even for a locked month.
            MonthlyFiguresDB dbEntity = await FindTrackedAsync(trimmedPersId, jahr, monat);
            // The lock is checked against the first day of the month, for example month 3 of year
            // Y becomes the 1st of March of Y.
            await PayrollLockGuard.EnsureNotLockedAsync(beasContext, trimmedPersId, new DateTime(jahr, monat, 1));

            // The key fields come from the arguments, not from the body, so an update cannot move
            // the figures to another person or month.
            dto.PersId = trimmedPersId;
            dto.Jahr = jahr;
            dto.Monat = monat;

            MonthlyFiguresDomain domainEntity = MonthlyFiguresMapper.FromDtoToDomain(dto);
            domainEntity.Validate();

            MonthlyFiguresMapper.ApplyFields(domainEntity, dbEntity);
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;
            await beasContext.SaveChangesAsync();

            return (await GetByKeyAsync(trimmedPersId, jahr, monat))!;
        }

        public async Task DeleteAsync(string persId, int jahr, int monat)
        {
            string trimmedPersId = persId.Trim();
            MonthlyFiguresDB dbEntity = await FindTrackedAsync(trimmedPersId, jahr, monat);
            await PayrollLockGuard.EnsureNotLockedAsync(beasContext, trimmedPersId, new DateTime(jahr, monat, 1));
            beasContext.MonthlyFigures.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        public async Task<List<MonthlyFiguresDto>> SetLockAsync(IReadOnlyList<MonthlyFiguresKeyDto> keys, bool locked, string currentUser)
        {
            DateTime now = DateTime.Now;
            foreach (MonthlyFiguresKeyDto key in keys)
            {
                MonthlyFiguresDB? dbEntity = await beasContext.MonthlyFigures.FirstOrDefaultAsync(MonthKey(key.PersId.Trim(), key.Jahr, key.Monat));
                // Only rows whose state actually changes are touched, and a null Locked counts as
                // unlocked. Keys with no row are skipped silently. LockedFrom and LockedDate are
                // written on both lock and unlock.
                if (dbEntity != null && ((dbEntity.Locked ?? 0) == 1) != locked)
                {
                    dbEntity.Locked = locked ? 1 : 0;
                    dbEntity.LockedFrom = currentUser;
                    dbEntity.LockedDate = DateTime.Today;
                    dbEntity.ModifiedTimestamp = now;
                    dbEntity.ModifiedUser = currentUser;
                }
            }
            // A single save commits all changed rows together.
            await beasContext.SaveChangesAsync();

            // The result follows the order of the keys and omits keys without a row. For example,
            // locking keys A and B where A was already locked modifies only B, yet both are
            // returned.
            List<MonthlyFiguresDto> refreshed = new List<MonthlyFiguresDto>();
            foreach (MonthlyFiguresKeyDto key in keys)
            {
                MonthlyFiguresDto? row = await GetByKeyAsync(key.PersId, key.Jahr, key.Monat);
                if (row != null)
                {
                    refreshed.Add(row);
                }
            }
            return refreshed;
        }

        /// <summary>
        /// The stored PersId is trimmed inside the expression while the argument is not, so callers
        /// must pass an already trimmed id.
        /// </summary>
        internal static Expression<Func<MonthlyFiguresDB, bool>> MonthKey(string trimmedPersId, int jahr, int monat)
        {
            return m => m.PersId.Trim() == trimmedPersId && m.Jahr == jahr && m.Monat == monat;
        }

        internal IQueryable<MonthlyFiguresDB> BuildQuery(string trimmedPersId)
        {
            // Untracked, for read-only use.
            return beasContext.MonthlyFigures.AsNoTracking().Where(m => m.PersId.Trim() == trimmedPersId);
        }

        internal IQueryable<PersonnelDB> BuildPersonQuery(string trimmedPersId)
        {
            return beasContext.Personnel.AsNoTracking().Where(p => p.PersId.Trim() == trimmedPersId);
        }

        private PersonRef? PersonInfo(string trimmedPersId)
        {
            // Projects straight to PersonRef, so only the five needed columns are read. Returns
            // null when no personnel row matches.
            return BuildPersonQuery(trimmedPersId)
                .Select(p => new PersonRef(p.Name1, p.Name2, p.Name3, p.PersgrpId, p.KststId))
                .FirstOrDefault();
        }

        /// <summary>
        /// All personnel rows by trimmed id; the first row wins when several trim to the same id.
        /// </summary>
        private Dictionary<string, PersonRef> PersonInfoByKey()
        {
            var byKey = new Dictionary<string, PersonRef>();
            foreach (var p in beasContext.Personnel.AsNoTracking()
                         .Select(p => new { p.PersId, Ref = new PersonRef(p.Name1, p.Name2, p.Name3, p.PersgrpId, p.KststId) }))
                byKey.TryAdd(p.PersId.Trim(), p.Ref);
            return byKey;
        }

        private async Task<MonthlyFiguresDB> FindTrackedAsync(string trimmedPersId, int jahr, int monat)
        {
            // Tracked, because update and delete save changes to this instance. The exception
            // arguments go in id, month, year order.
            return await beasContext.MonthlyFigures.FirstOrDefaultAsync(MonthKey(trimmedPersId, jahr, monat))
                   ?? throw new EntityNotFoundException("MONTHLY_FIGURES", trimmedPersId, monat, jahr);
        }

        /// <summary>
        /// Carries the personnel fields that MonthlyFiguresMapper.ToDto expects alongside each row.
        /// </summary>
        private sealed record PersonRef(string? Name1, string? Name2, string? Name3, string? PersgrpId, string? KststId);
    }
}
