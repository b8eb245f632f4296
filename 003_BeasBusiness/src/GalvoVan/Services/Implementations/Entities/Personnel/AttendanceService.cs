/*
 * Reads, creates, updates, deletes, previews and recalculates attendance bookings for personnel.
 * Reads map stored rows to DTOs with display data (name, icon, color) for the calculated shift,
 * period rule and wage type, plus a flag saying whether the booking's month is payroll-locked.
 * Each write maps the DTO to a domain object, validates it, checks referenced codes and the
 * payroll lock, copies fields onto the entity, lets a resolver fill in effective values, saves,
 * and only then rewrites the roster for the affected valuation days. Recalculation re-runs the
 * resolver over stored rows in a bounded date window and rewrites every day in it.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Models.WageType;
using BeasBusiness.Models.CostCenter;
using BeasBusiness.Models.BusinessPlace;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Models.System.SystemSetting;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel
{
    public class AttendanceService : IAttendanceRepository
    {
        /// <summary>
        /// Compared with the day difference, not the inclusive day count: from the first of
        /// January, the fourth of March (difference 62) is accepted and the fifth is rejected, so
        /// up to 63 calendar days can be covered.
        /// </summary>
        internal const int MaxRecalculationPeriodDays = 62;

        /// <summary>
        /// System setting written by ScheduleNextBatchRecalculationAsync to hold the next batch run
        /// date.
        /// </summary>
        internal const string NextBatchRecalculationVariable = "fdc_nextcalculation";

        internal const int BatchRecalculationIntervalDays = 25;

        private readonly BeasDbContext beasContext;

        private readonly ISystemSettingsRepository systemSettings;

        public AttendanceService(BeasDbContext beasContext, ISystemSettingsRepository systemSettings)
        {
            this.beasContext = beasContext;
            this.systemSettings = systemSettings;
        }

        public async Task ScheduleNextBatchRecalculationAsync(DateTime today)
        {
            // The time of day is dropped before adding the interval. With the invariant culture
            // the slashes stay literal, so the stored text does not depend on the server culture.
            var nextDate = today.Date.AddDays(BatchRecalculationIntervalDays).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

            await systemSettings.SaveAsync(
            [
                new SystemSettingWriteDto
                {
                    VariableId = NextBatchRecalculationVariable,
                    Value = nextDate,
                },
            ], string.Empty);
        }

        public async Task<List<AttendanceDto>> GetByPersonAsync(string persId)
        {
            var trimmed = persId.Trim();

            // Both sides are trimmed because stored person ids may carry padding; a null PersId
            // never matches.
            var rows = await beasContext.AttendanceTimes.AsNoTracking()
                .Where(x => x.PersId != null && x.PersId.Trim() == trimmed)
                .ToListAsync();

            var shifts = await ShiftDisplayByKey();
            var periodRules = await PeriodRuleDisplayByKey();
            var wageTypes = await WageTypeDisplayByKey();
            // Holds (year, month) pairs; a row is flagged locked when its VonDat falls in one of
            // them.
            var lockedMonths = await PayrollLockGuard.LockedMonthsAsync(beasContext, trimmed);

            // Newest bookings first. The three lookups are loaded once per call and shared by all
            // rows.
            return rows
                .OrderByDescending(db => db.VonDat)
                .Select(db => AttendanceMapper.ToDto(db, Resolve(shifts, db.RechSchichtId), Resolve(periodRules, db.RechStdRglId), Resolve(wageTypes, db.RechWageType), lockedMonths.Contains((db.VonDat.Year, db.VonDat.Month))))
                .ToList();
        }

        /// <summary>
        /// Returns null rather than throwing when the key is unknown, unlike UpdateAsync and
        /// DeleteAsync.
        /// </summary>
        public async Task<AttendanceDto?> GetByKeyAsync(double buchNrId)
        {
            var db = await beasContext.AttendanceTimes.AsNoTracking()
                .FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);

            if (db == null)
            {
                return null;
            }

            var lockedMonths = await PayrollLockGuard.LockedMonthsAsync(beasContext, db.PersId ?? string.Empty);

            return AttendanceMapper.ToDto(
                db,
                Resolve(await ShiftDisplayByKey(), db.RechSchichtId),
                Resolve(await PeriodRuleDisplayByKey(), db.RechStdRglId),
                Resolve(await WageTypeDisplayByKey(), db.RechWageType),
                lockedMonths.Contains((db.VonDat.Year, db.VonDat.Month)));
        }

        public async Task<AttendanceDto?> CreateAsync(AttendanceDto dto, string currentUser)
        {
            var domain = AttendanceMapper.FromDtoToDomain(dto);
            // Trimmed before validation so the reference check, lock check and the stored row all
            // use the same id.
            domain.PersId = domain.PersId.Trim();
            domain.Validate();

            await EnsureReferencesExistAsync(domain);
            // Lock check runs before any id is allocated or anything is written, so a locked month
            // leaves the table unchanged.
            await PayrollLockGuard.EnsureNotLockedAsync(beasContext, domain.PersId, domain.VonDat);

            // Next id is the current maximum plus one; an empty table yields 0, so the first
            // booking gets 1.
            var existingMaxId = await beasContext.AttendanceTimes.AnyAsync() ? await beasContext.AttendanceTimes.MaxAsync(x => x.BuchNrId) : 0;
            var buchNrId = existingMaxId + 1;
            var now = DateTime.Now;

            // The non-blank Geaendert and OrginalZeit values mark a manual entry and also keep
            // StampFirstTimeEdit from overwriting them on later updates.
            var entity = new AttendanceTimeDB
            {
                BuchNrId = buchNrId,
                PersId = domain.PersId,
                Geaendert = "M",
                OrginalZeit = "Manuell eingetragen",
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser,
            };

            // Fields must be on the entity before the resolver runs, because it reads PersId and
            // VonDat from it.
            AttendanceMapper.ApplyFields(domain, entity);

            await ApplyEffectiveValuesAsync(entity);

            beasContext.AttendanceTimes.Add(entity);
            await beasContext.SaveChangesAsync();

            // Roster is rewritten for the valuation day, falling back to VonDat when BewertungDat
            // is null.
            await new FdcRosterWriter(beasContext).RewriteDaysAsync(domain.PersId, [entity.BewertungDat ?? entity.VonDat]);

            // Re-reading by key returns the booking with display values and lock flag filled in.
            return await GetByKeyAsync(buchNrId);
        }

        public async Task<AttendanceDto?> UpdateAsync(double buchNrId, AttendanceDto dto, string currentUser)
        {
            // Loaded with tracking so the changes below are written by SaveChangesAsync.
            var db = await beasContext.AttendanceTimes.FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);

            if (db == null)
            {
                throw new EntityNotFoundException("ATTENDANCE_BOOKING", buchNrId);
            }

            // The person always comes from the stored row, overwriting whatever the caller sent,
            // so an update cannot move a booking to another person; the caller's DTO is changed
            // too.
            dto.PersId = (db.PersId ?? string.Empty).Trim();

            var domain = AttendanceMapper.FromDtoToDomain(dto);
            domain.Validate();

            await EnsureReferencesExistAsync(domain, db);
            // Both the stored and the new start date are checked, so moving a booking into or out
            // of a locked month is refused.
            await PayrollLockGuard.EnsureNotLockedAsync(beasContext, dto.PersId, db.VonDat, domain.VonDat);

            // Captured before ApplyFields overwrites them; StampFirstTimeEdit and the roster
            // rewrite need the old values.
            var oldVonDat = db.VonDat;
            var oldBisDat = db.BisDat;
            var oldValuationDay = (db.BewertungDat ?? db.VonDat).Date;

            AttendanceMapper.ApplyFields(domain, db);

            StampFirstTimeEdit(db, oldVonDat, oldBisDat);

            await ApplyEffectiveValuesAsync(db);

            db.ModifiedTimestamp = DateTime.Now;
            db.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            // Both the old and new valuation days are rewritten so the day a booking left is
            // recalculated as well; if they match, the same day is passed twice.
            await new FdcRosterWriter(beasContext).RewriteDaysAsync(dto.PersId, [oldValuationDay, (db.BewertungDat ?? db.VonDat).Date]);

            return await GetByKeyAsync(buchNrId);
        }

        public async Task DeleteAsync(double buchNrId)
        {
            var db = await beasContext.AttendanceTimes.FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);

            if (db == null)
            {
                throw new EntityNotFoundException("ATTENDANCE_BOOKING", buchNrId);
            }

            await PayrollLockGuard.EnsureNotLockedAsync(beasContext, db.PersId ?? string.Empty, db.VonDat);

            // Captured before Remove, since the roster rewrite needs them after the row is gone.
            var persId = (db.PersId ?? string.Empty).Trim();
            var valuationDay = (db.BewertungDat ?? db.VonDat).Date;

            beasContext.AttendanceTimes.Remove(db);
            await beasContext.SaveChangesAsync();

            await new FdcRosterWriter(beasContext).RewriteDaysAsync(persId, [valuationDay]);
        }

        /// <summary>
        /// Builds an entity that is never added to the context, so nothing is saved. Apart from the
        /// VonDat check there is no validation, reference check or lock check.
        /// </summary>
        public async Task<AttendancePreviewDto> PreviewAsync(AttendanceDto draft)
        {
            if (draft.VonDat == default)
            {
                throw new ValidationException("From date/time is required.");
            }

            var domain = AttendanceMapper.FromDtoToDomain(draft);
            domain.PersId = domain.PersId.Trim();

            var db = new AttendanceTimeDB
            {
                BuchNrId = draft.BuchNrId,
                PersId = domain.PersId,
            };

            AttendanceMapper.ApplyFields(domain, db);

            var from = db.VonDat.Date;

            // Data is loaded for the day before through the day after the booking's start day.
            var dataSet = await FdcDataSetLoader.LoadAsync(beasContext, domain.PersId, from.AddDays(-1), from.AddDays(1));

            var resolver = dataSet.CreateResolver();
            resolver.Apply(db);

            // The day is calculated for the valuation day, with DateTime.Today passed as the
            // reference date.
            var top = FdcRosterCalculator.CalculateDay(dataSet, resolver, domain.PersId, (db.BewertungDat ?? db.VonDat).Date, DateTime.Today);

            var preview = FdcPreviewComposer.Compose(
                dataSet,
                db,
                top,
                Resolve(await ShiftDisplayByKey(), db.RechSchichtId).Bez,
                Resolve(await PeriodRuleDisplayByKey(), db.RechStdRglId).Bez);

            // The wage type description is looked up from the composed preview's RechWageType, not
            // from the entity.
            preview.WageTypeDescription = Resolve(await WageTypeDisplayByKey(), preview.RechWageType).Bez;

            return preview;
        }

        public async Task<int> RecalculateAsync(string? persId, DateTime fromDate, DateTime toDate)
        {
            if (fromDate.Date > toDate.Date)
            {
                throw new ValidationException("The start date must not be after the end date.");
            }

            if ((toDate.Date - fromDate.Date).TotalDays > MaxRecalculationPeriodDays)
            {
                throw new ValidationException($"The maximum period is {MaxRecalculationPeriodDays} days.");
            }

            // A blank or null person id means every active person, meaning Aktiv is null or 1.
            var filterPersId = (persId ?? string.Empty).Trim();

            if (filterPersId != string.Empty)
            {
                return await RecalculatePersonAsync(filterPersId, fromDate, toDate);
            }

            var personnelIds = await beasContext.Personnel.AsNoTracking()
                .Where(x => x.Aktiv == null || x.Aktiv == 1)
                .Select(x => x.PersId)
                .ToListAsync();

            var total = 0;

            foreach (var id in personnelIds)
            {
                total += await RecalculatePersonAsync(id.Trim(), fromDate, toDate);

                // Clears tracked entities after each person, so rows from earlier persons are not
                // held or saved again later in the loop.
                beasContext.ChangeTracker.Clear();
            }

            // Sum of booking rows re-resolved across all persons.
            return total;
        }

        public async Task<int> RecalculatePersonAsync(string persId, DateTime fromDate, DateTime toDate)
        {
            persId = persId.Trim();

            // Exclusive upper bound of midnight after toDate, so bookings at any time on toDate
            // are included.
            var windowEnd = toDate.Date.AddDays(1);

            var rows = await beasContext.AttendanceTimes
                .Where(x => x.PersId != null && x.PersId.Trim() == persId && x.VonDat >= fromDate.Date && x.VonDat < windowEnd)
                .ToListAsync();

            if (rows.Count > 0)
            {
                // The resolver's data covers only the span of days that actually have rows, not
                // the whole requested window.
                var resolver = await BuildResolverAsync(persId, rows.Min(x => x.VonDat).Date, rows.Max(x => x.VonDat).Date);

                foreach (var db in rows)
                {
                    resolver.Apply(db);
                }

                // Rows are tracked, so the values set by Apply are written here.
                await beasContext.SaveChangesAsync();
            }

            // Runs even when no rows were found, so every day in the window is rewritten,
            // including days without bookings.
            await new FdcRosterWriter(beasContext).RewriteDaysAsync(persId, FdcRosterWriter.DayRange(fromDate, toDate));

            // Counts booking rows, not roster days.
            return rows.Count;
        }

        /// <summary>
        /// Runs only when VonDat or BisDat changed. It sets Geaendert to "J" if blank and keeps the
        /// first original time, formatted as "dd.MM.yyyy HH:mm - HH:mm". With no old BisDat, the
        /// trailing space is trimmed, leaving "dd.MM.yyyy HH:mm -".
        /// </summary>
        private static void StampFirstTimeEdit(AttendanceTimeDB db, DateTime oldVonDat, DateTime? oldBisDat)
        {
            if (db.VonDat == oldVonDat && db.BisDat == oldBisDat)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(db.Geaendert))
            {
                db.Geaendert = "J";
            }

            if (string.IsNullOrWhiteSpace(db.OrginalZeit))
            {
                var originalVon = oldVonDat.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
                var originalBis = oldBisDat?.ToString("HH:mm", CultureInfo.InvariantCulture) ?? string.Empty;

                db.OrginalZeit = $"{originalVon} - {originalBis}".TrimEnd();
            }
        }

        private async Task EnsureReferencesExistAsync(AttendanceDomain domain, AttendanceTimeDB? stored = null)
        {
            // A code is checked only when ChangedCode.Of returns one; on create there is no stored
            // row to compare with.
            var shiftId = ChangedCode.Of(domain.SchichtId, stored?.SchichtId);

            if (shiftId != null && !await beasContext.ShiftDefinitions.AsNoTracking().AnyAsync(PersonnelService.ShiftDefinitionMatches(shiftId)))
            {
                throw new ValidationException($"Shift '{shiftId}' does not exist.");
            }

            var periodRuleId = ChangedCode.Of(domain.StdRglId, stored?.StdRglId);

            if (periodRuleId != null && !await beasContext.PeriodRules.AsNoTracking().AnyAsync(PersonnelService.PeriodRuleMatches(periodRuleId)))
            {
                throw new ValidationException($"Period rule '{periodRuleId}' does not exist.");
            }

            var wageType = ChangedCode.Of(domain.WageType, stored?.WageType);

            if (wageType != null && !await beasContext.WageTypes.AsNoTracking().AnyAsync(WageTypeMatches(wageType)))
            {
                throw new ValidationException($"Wage type '{wageType}' does not exist.");
            }

            var costCenter = ChangedCode.Of(domain.KststId, stored?.KststId);

            if (costCenter != null && !await beasContext.CostCenters.AsNoTracking().AnyAsync(CostCenterMatches(costCenter)))
            {
                throw new ValidationException($"Cost center '{costCenter}' does not exist.");
            }

            // A branch id, when present, is always looked up. The found branch's name is copied
            // into the domain so ApplyFields stores it.
            if (domain.BplId is { } branchId)
            {
                var branch = await beasContext.BusinessPlaces.AsNoTracking()
                    .FirstOrDefaultAsync(BusinessPlaceMatches(branchId));

                if (branch != null)
                {
                    domain.BplName = Trimmed(branch.BranchName);
                }
                else if (stored != null && stored.BplId == branchId)
                {
                    domain.BplName = Trimmed(stored.BplName);
                }
                else
                {
                    throw new ValidationException($"Branch '{branchId}' does not exist.");
                }
            }
        }

        private static string? Trimmed(string? value)
        {
            // Blank or whitespace-only values become null; others are trimmed.
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        /// <summary>
        /// Expression form so Entity Framework can translate it into the query. Only the column is
        /// trimmed, so callers must pass a trimmed code.
        /// </summary>
        internal static global::System.Linq.Expressions.Expression<global::System.Func<WageTypeDB, bool>> WageTypeMatches(string wageType)
        {
            return w => w.WageType.Trim()  == wageType;
        }

        internal static global::System.Linq.Expressions.Expression<global::System.Func<CostCenterDB, bool>> CostCenterMatches(string code)
        {
            return c => c.Code.Trim() == code;
        }

        internal static global::System.Linq.Expressions.Expression<global::System.Func<BusinessPlaceDB, bool>> BusinessPlaceMatches(int branchId)
        {
            return b => b.BranchId == branchId;
        }

        private async Task ApplyEffectiveValuesAsync(AttendanceTimeDB db)
        {
            // Resolver data is loaded for the booking's start day only.
            var resolver = await BuildResolverAsync((db.PersId ?? string.Empty).Trim(), db.VonDat.Date, db.VonDat.Date);

            resolver.Apply(db);
        }

        private async Task<AttendanceEffectiveValueResolver> BuildResolverAsync(string trimmedPersId, DateTime minDay, DateTime maxDay)
        {
            var dataSet = await FdcDataSetLoader.LoadAsync(beasContext, trimmedPersId, minDay, maxDay);

            return dataSet.CreateResolver();
        }

        private async Task<Dictionary<string, (string? Bez, string? Icon, int? Color)>> ShiftDisplayByKey()
        {
            var shifts = await beasContext.ShiftDefinitions.AsNoTracking()
                .Select(s => new { s.SchichtId, s.Bez, s.BitmapId, s.Color })
                .ToListAsync();

            // Keys are trimmed; rows whose ids differ only by padding collapse into one key, and
            // the first one loaded wins.
            return shifts
                .GroupBy(s => s.SchichtId.Trim())
                .ToDictionary(g => g.Key, g => (g.First().Bez?.Trim(), g.First().BitmapId?.Trim(), g.First().Color));
        }

        private async Task<Dictionary<string, (string? Bez, string? Icon, int? Color)>> PeriodRuleDisplayByKey()
        {
            var rules = await beasContext.PeriodRules.AsNoTracking()
                .Select(p => new { p.StdRglId, p.Bez, p.BitmapId, p.Color })
                .ToListAsync();

            return rules
                .GroupBy(p => p.StdRglId.Trim())
                .ToDictionary(g => g.Key, g => (g.First().Bez?.Trim(), g.First().BitmapId?.Trim(), g.First().Color));
        }

        private async Task<Dictionary<string, (string? Bez, string? Icon, int? Color)>> WageTypeDisplayByKey()
        {
            var wageTypes = await beasContext.WageTypes.AsNoTracking()
                .Select(w => new { w.WageType, w.Description, w.BitmapId, w.Color })
                .ToListAsync();

            return wageTypes
                .GroupBy(w => w.WageType.Trim())
                .ToDictionary(g => g.Key, g => (g.First().Description?.Trim(), g.First().BitmapId?.Trim(), g.First().Color));
        }

        private static (string? Bez, string? Icon, int? Color) Resolve(Dictionary<string, (string? Bez, string? Icon, int? Color)> display, string? key)
        {
            // A null or unknown key yields the default tuple with all three values null; the key
            // is trimmed to match the trimmed dictionary keys.
            return key != null && display.TryGetValue(key.Trim(), out var result) ? result : default;
        }
    }
}
