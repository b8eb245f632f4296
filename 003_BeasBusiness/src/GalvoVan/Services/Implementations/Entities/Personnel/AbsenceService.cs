/*
 * Reads, creates, updates and deletes absence bookings in AbsenceTimes and returns them as DTOs,
 * adding the description, bitmap and color looked up by trimmed code from AbsenceTypes and
 * WageTypes. Each write first validates the domain model and checks that referenced codes exist.
 * It then asks PayrollLockGuard whether the affected range is locked, saves, and has
 * FdcRosterWriter rewrite the roster days the booking covers. Two calendar helpers count or step
 * over BeasKalenders days whose WorkPercentage is above zero.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.BeasKalender;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.WageType;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel
{
    /// <summary>
    /// Every write goes through the one injected context, so FdcRosterWriter and the read-back in
    /// GetByKeyAsync work on the state that was just saved.
    /// </summary>
    public class AbsenceService : IAbsenceRepository
    {
        private readonly BeasDbContext beasContext;

        // Serialises booking-number allocation and insert so concurrent creates cannot pick the same number.
        private static readonly SemaphoreSlim NextIdLock = new SemaphoreSlim(1, 1);

        public AbsenceService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Both the argument and the stored PersId are trimmed, so ids padded with spaces still
        /// match; persId itself must not be null, since it is trimmed before the query.
        /// </summary>
        public async Task<List<AbsenceDto>> GetByPersonAsync(string persId)
        {
            string trimmed = persId.Trim();

            List<BeasBusiness.Models.AbsenceTime.AbsenceTimeDB> rows = await beasContext.AbsenceTimes
                .AsNoTracking()
                .Where(x => x.PersId != null && x.PersId.Trim() == trimmed)
                .ToListAsync();

            // Both lookup tables are loaded once per call and resolved in memory for each row,
            // instead of querying once per booking.
            var reasonDisplay = await ReasonDisplayByKey();
            var wageTypeDisplay = await WageTypeDisplayByKey();

            // Sorting runs in memory after loading; rows whose Von is null sort last under
            // descending order.
            return rows
                .OrderByDescending(db => db.Von)
                .Select(db => AbsenceMapper.ToDto(
                    db,
                    Resolve(reasonDisplay, db.AbsenceReasonId),
                    Resolve(wageTypeDisplay, db.WageType1),
                    Resolve(wageTypeDisplay, db.WageType2)))
                .ToList();
        }

        /// <summary>
        /// Returns null when no row has the key; CreateAsync and UpdateAsync call this to return
        /// the saved booking with its display data.
        /// </summary>
        public async Task<AbsenceDto?> GetByKeyAsync(int buchNrId)
        {
            var db = await beasContext.AbsenceTimes.AsNoTracking()
                .FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);
            if (db == null)
            {
                return null;
            }

            var wageTypeDisplay = await WageTypeDisplayByKey();

            return AbsenceMapper.ToDto(db,
                Resolve(await ReasonDisplayByKey(), db.AbsenceReasonId),
                Resolve(wageTypeDisplay, db.WageType1),
                Resolve(wageTypeDisplay, db.WageType2));
        }

        public async Task<AbsenceDto> CreateAsync(AbsenceDto dto, string currentUser)
        {
            var domain = AbsenceMapper.FromDtoToDomain(dto);
            // PersId is trimmed before validation, the lock check and storage, so the new row
            // never carries padding.
            domain.PersId = domain.PersId.Trim();
            domain.Validate();

            await EnsureReferencesExistAsync(domain);
            // Both the employee and the time range are known at this point, so the lock applies
            // before the booking is ever written.
            await PayrollLockGuard.EnsureNotLockedAsync(beasContext, domain.PersId,
                domain.Von, domain.Bis);

            // A missing hour count is stored as 0.
            domain.Hours ??= 0;

            // The id is max + 1 read under the lock together with the insert, so two creates running
            // at once cannot compute the same BuchNrId; an empty table starts at 1.
            int nextId;
            await NextIdLock.WaitAsync();
            try
            {
                // For example, if the highest existing BuchNrId is 41, the new booking gets 42.
                nextId = await beasContext.AbsenceTimes.AnyAsync()
                    ? await beasContext.AbsenceTimes.MaxAsync(x => x.BuchNrId) + 1
                    : 1;

                DateTime now = DateTime.Now;
                AbsenceTimeDB db = new AbsenceTimeDB
                {
                    BuchNrId = nextId,
                    PersId = domain.PersId,
                    // ZeitBeachtung is mandatory and has no input of its own, so it is always "J".
                    ZeitBeachtung = "J",
                    CreatedTimestamp = now,
                    CreatedUser = currentUser,
                    ModifiedTimestamp = now,
                    ModifiedUser = currentUser
                };
                // ApplyFields runs after the fixed fields are set, copying the domain values onto
                // the new row.
                AbsenceMapper.ApplyFields(domain, db);

                beasContext.AbsenceTimes.Add(db);
                await beasContext.SaveChangesAsync();
            }
            finally
            {
                // Releasing in finally keeps a failed save from leaving the semaphore held and
                // blocking every later create.
                NextIdLock.Release();
            }

            // A booking changes which days have absence text, so the FDC has to follow.
            await new FdcRosterWriter(beasContext)
                .RewriteDaysAsync(domain.PersId, FdcRosterWriter.DayRange(domain.Von, domain.Bis));

            // The row was just saved under nextId, so the read-back is expected to find it.
            return (await GetByKeyAsync(nextId))!;
        }

        public async Task<AbsenceDto> UpdateAsync(int buchNrId, AbsenceDto dto, string currentUser)
        {
            // The row is loaded tracked, so the changes ApplyFields makes below are written by
            // SaveChangesAsync.
            var db = await beasContext.AbsenceTimes.FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);
            if (db == null)
            {
                // A missing booking raises EntityNotFoundException instead of returning null.
                throw new EntityNotFoundException("ABSENCE_BOOKING", buchNrId);
            }

            // The employee is taken from the stored row, overriding whatever the caller sent, so
            // an update cannot move a booking to another employee.
            dto.PersId = (db.PersId ?? string.Empty).Trim();
            var domain = AbsenceMapper.FromDtoToDomain(dto);
            domain.Validate();

            await EnsureReferencesExistAsync(domain, db);
            // The guard receives both the stored range and the requested range, so the booking can
            // neither leave nor enter a locked period.
            await PayrollLockGuard.EnsureNotLockedAsync(beasContext, dto.PersId,
                db.Von, db.Bis, domain.Von, domain.Bis);

            domain.Hours ??= 0;

            // The change may move the range, or delete it outright, so both ends have to be
            // rewritten -- otherwise the old range keeps showing the deleted booking's text.
            List<DateTime> affectedDays = db.Von.HasValue
                ? FdcRosterWriter.DayRange(db.Von.Value, db.Bis ?? db.Von.Value).ToList()
                : new List<DateTime>();

            // The old days were captured above because ApplyFields overwrites Von and Bis on this
            // tracked row.
            AbsenceMapper.ApplyFields(domain, db);
            db.ModifiedTimestamp = DateTime.Now;
            db.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            // Where the old and new ranges overlap, the list holds those days twice, and it is
            // passed on unchanged.
            affectedDays.AddRange(FdcRosterWriter.DayRange(domain.Von, domain.Bis));
            await new FdcRosterWriter(beasContext).RewriteDaysAsync(dto.PersId, affectedDays);

            return (await GetByKeyAsync(buchNrId))!;
        }

        public async Task DeleteAsync(int buchNrId)
        {
            var db = await beasContext.AbsenceTimes.FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);
            if (db == null)
            {
                throw new EntityNotFoundException("ABSENCE_BOOKING", buchNrId);
            }
            // The lock check runs before anything is removed, so a locked booking stays untouched.
            await PayrollLockGuard.EnsureNotLockedAsync(beasContext, db.PersId ?? string.Empty,
                db.Von, db.Bis);

            // No cascade FK to PERSONNEL_SHIFT_MODELS, so the FDC text has to be cleared here,
            // in the same unit of work as the delete -- see FdcRosterWriter for why a leftover
            // day would keep showing the booking's info text.
            string persId = (db.PersId ?? string.Empty).Trim();
            // The range is read before Remove and SaveChangesAsync, while the row's values are
            // still at hand.
            List<DateTime> affectedDays = db.Von.HasValue
                ? FdcRosterWriter.DayRange(db.Von.Value, db.Bis ?? db.Von.Value).ToList()
                : new List<DateTime>();

            beasContext.AbsenceTimes.Remove(db);
            await beasContext.SaveChangesAsync();

            await new FdcRosterWriter(beasContext).RewriteDaysAsync(persId, affectedDays);
        }

        // ---- duration calc helpers --------------------------------------------------------

        public async Task<int> CountWorkdaysAsync(DateTime from, DateTime to)
        {
            // Time parts are dropped and both ends are inclusive; a Monday to the following
            // Friday, each with WorkPercentage above zero, counts 5.
            DateTime lo = from.Date;
            DateTime hi = to.Date;
            if (hi < lo)
            {
                // A reversed range yields 0 rather than a negative count.
                return 0;
            }
            // Days missing from BeasKalenders are simply not counted.
            return await beasContext.BeasKalenders.AsNoTracking()
                .CountAsync(k => k.DateId >= lo && k.DateId <= hi && k.WorkPercentage > 0);
        }

        public async Task<DateTime?> AddWorkdaysAsync(DateTime from, int workdays)
        {
            // The start date counts as the first workday when it is one itself.
            DateTime lo = from.Date;
            if (workdays <= 0)
            {
                // Zero or negative workdays return the start date unchanged.
                return lo;
            }
            // For workdays = 3, this takes the first three working calendar days on or after the
            // start date and returns the third.
            List<DateTime> workdaysAfter = await beasContext.BeasKalenders.AsNoTracking()
                .Where(k => k.DateId >= lo && k.WorkPercentage > 0)
                .OrderBy(k => k.DateId)
                .Take(workdays)
                .Select(k => k.DateId)
                .ToListAsync();

            if (workdaysAfter.Count < workdays)
            {
                // Null means the calendar table ends before enough workdays are found.
                return null;
            }
            return workdaysAfter[workdays - 1];
        }

        // ---- reference validation ---------------------------------------------------------

        // Only validated when the code is actually set (or, on update, changed), so a stored
        // code without a matching ABSENCE_TYPES/WAGE_TYPES row does not block unrelated edits.
        private async Task EnsureReferencesExistAsync(AbsenceDomain domain, AbsenceTimeDB? stored = null)
        {
            // ChangedCode.Of decides which code is checked; null skips the lookup.
            string? reasonId = ChangedCode.Of(domain.AbsenceReasonId, stored?.AbsenceReasonId);
            if (reasonId != null)
            {
                bool exists = await beasContext.AbsenceTypes.AsNoTracking()
                    .AnyAsync(PersonnelShiftModelsService.AbsenceTypeMatches(reasonId));
                if (!exists)
                {
                    throw new ValidationException($"Absence reason '{reasonId}' does not exist.");
                }
            }

            foreach ((string field, string? value, string? before) in new[]
            {
                ("Wage type 1", domain.WageType1, stored?.WageType1),
                ("Wage type 2", domain.WageType2, stored?.WageType2)
            })
            {
                string? wageType = ChangedCode.Of(value, before);
                // The short-circuit skips the database query when there is no code to check.
                bool exists = wageType == null || await beasContext.WageTypes.AsNoTracking()
                    .AnyAsync(AttendanceService.WageTypeMatches(wageType));
                if (wageType != null && !exists)
                {
                    throw new ValidationException($"{field} '{wageType}' does not exist.");
                }
            }
        }

        /// <summary>
        /// Only four columns are loaded; grouping by the trimmed key and keeping the first row of
        /// each group means codes that collide after trimming do not make ToDictionary throw.
        /// </summary>
        private async Task<Dictionary<string, (string? Description, string? BitmapId, int? Color)>> ReasonDisplayByKey()
        {
            return (await beasContext.AbsenceTypes.AsNoTracking()
                    .Select(a => new
                    {
                        a.AbsenceReasonId,
                        a.Description,
                        a.BitmapId,
                        a.Color
                    })
                    .ToListAsync())
                .GroupBy(a => a.AbsenceReasonId.Trim())
                .ToDictionary(
                    g => g.Key,
                    g => (g.First().Description?.Trim(), g.First().BitmapId?.Trim(), g.First().Color));
        }

        private async Task<Dictionary<string, (string? Description, string? BitmapId, int? Color)>> WageTypeDisplayByKey()
        {
            // Built the same way as the reason lookup, keyed by the trimmed wage type code, with
            // description and bitmap trimmed.
            return (await beasContext.WageTypes.AsNoTracking()
                    .Select(w => new
                    {
                        w.WageType,
                        w.Description,
                        w.BitmapId,
                        w.Color
                    })
                    .ToListAsync())
                .GroupBy(w => w.WageType.Trim())
                .ToDictionary(
                    g => g.Key,
                    g => (g.First().Description?.Trim(), g.First().BitmapId?.Trim(), g.First().Color));
        }

        private static (string? Description, string? BitmapId, int? Color) Resolve(
            Dictionary<string, (string? Description, string? BitmapId, int? Color)> display, string? key)
        {
            // The key is trimmed to match the trimmed dictionary keys; a null or unknown key gives
            // an all-null tuple, so the mapper receives empty display data instead of an error.
            return key != null && display.TryGetValue(key.Trim(), out var found)
                ? found
                : (null, null, null);
        }
    }
}
