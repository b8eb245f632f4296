/*
 * Reads, for one person and a day range, every input the FDC composer needs and packs it into an
 * FdcDataSet. Rows for the person are matched on the trimmed personnel id. Calendar and holiday
 * rows cover the whole months the range touches, and attendance rows use a slightly wider window.
 * Definition tables are loaded whole and indexed by trimmed id or by date. Each lookup keeps the
 * first row per key, so duplicate ids or dates collapse without error.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.BeasKalender;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel.Fdc
{
    /// <summary>
    /// Loads the history-independent inputs the FDC composer needs. Every query applies
    /// <c>AsNoTracking</c>: these are reference / definition tables that are only read.
    /// </summary>
    internal static partial class FdcDataSetLoader
    {
        /// <summary>
        /// trimmedPersId must already be trimmed, because every person filter compares it with the
        /// trimmed stored id and never trims the argument itself.
        /// </summary>
        public static async global::System.Threading.Tasks.Task<FdcDataSet> LoadAsync(
            BeasDbContext beasContext,
            string trimmedPersId,
            global::System.DateTime minDay,
            global::System.DateTime maxDay)
        {
            // This is null when no personnel row matches, and the data set then carries a null
            // Person instead of failing.
            var person = await beasContext.Personnel
                .AsNoTracking()
                .FirstOrDefaultAsync(p => p.PersId.Trim() == trimmedPersId);

            var specialShifts = await beasContext.PersonnelSpecialShifts
                .AsNoTracking()
                .Where(s => s.PersId.Trim() == trimmedPersId)
                .ToListAsync();

            var shiftModels = await beasContext.PersonnelRuleWorkingTimes
                .AsNoTracking()
                .Where(m => m.PersId.Trim() == trimmedPersId)
                .ToListAsync();

            // Calendar covers the whole months spanned by the data window.
            var calendarStart = new global::System.DateTime(minDay.Year, minDay.Month, 1);
            // This end is exclusive: a maxDay on any day of a month yields the first day of the
            // following month, so the whole last month is included.
            var calendarEnd = new global::System.DateTime(maxDay.Year, maxDay.Month, 1).AddMonths(1);
            var calendarRows = await beasContext.BeasKalenders
                .AsNoTracking()
                .Where(k => k.DateId >= calendarStart && k.DateId < calendarEnd)
                .ToListAsync();

            // Keys are dates without a time part, and when several calendar rows share a date, the
            // first row the query returned wins.
            var dayTemplateByDate = calendarRows
                .GroupBy(k => k.DateId.Date)
                .ToDictionary(g => g.Key, g => AttendanceEffectiveValueResolver.Trimmed(g.First().TagmusterId));
            // A missing work percentage becomes 0 rather than null, so every calendar date in
            // range maps to a number.
            var workdayPercentByDate = calendarRows
                .GroupBy(k => k.DateId.Date)
                .ToDictionary(g => g.Key, g => g.First().WorkPercentage ?? 0m);
            // A calendar date with a text (INFO) is a holiday, as the factory calendar marks it.
            var holidayDates = (await beasContext.FactoryCalendars
                .AsNoTracking()
                .Where(k => k.DateId >= calendarStart && k.DateId < calendarEnd && k.Info != null && k.Info != "")
                .Select(k => k.DateId)
                .ToListAsync())
                .Select(d => d.Date)
                .ToHashSet();

            var shifts = await beasContext.ShiftDefinitions
                .AsNoTracking()
                .ToListAsync();
            // Indexing by the trimmed shift id lets padded database values match trimmed ids, and
            // duplicate ids keep the first definition.
            var shiftsById = shifts
                .GroupBy(s => s.SchichtId.Trim())
                .ToDictionary(g => g.Key, g => g.First());

            var workHourRows = await beasContext.ShiftWorkHours
                .AsNoTracking()
                .ToListAsync();
            var workHours = FdcWorkHours.From(workHourRows);

            var periodRules = await beasContext.PeriodRules
                .AsNoTracking()
                .ToListAsync();
            var rulesById = periodRules
                .GroupBy(p => p.StdRglId.Trim())
                .ToDictionary(g => g.Key, g => FdcRoundingRule.From(g.First()));

            // Attendance rows: the window extends two days beyond the range on each side.
            var attendanceStart = minDay.AddDays(-2);
            // The bound is exclusive, so adding three days admits rows starting at any time on the
            // second day after maxDay when maxDay is at midnight.
            var attendanceEnd = maxDay.AddDays(3);
            // All absences of the person are loaded, and the overlap with the range is tested in
            // memory below.
            var absenceRows = await beasContext.AbsenceTimes
                .AsNoTracking()
                .Where(a => a.PersId != null && a.PersId.Trim() == trimmedPersId)
                .ToListAsync();
            // An absence is kept when it starts on or before maxDay and ends on or after minDay. A
            // missing Bis makes it a one-day absence on Von, and rows without Von are dropped.
            // Example: Von on the 3rd with no Bis, against a range from the 1st to the 5th, is
            // kept.
            var absences = absenceRows
                .Where(a => a.Von.HasValue && a.Von.Value.Date <= maxDay.Date
                    && (a.Bis ?? a.Von).Value.Date >= minDay.Date)
                .ToList();
            var absenceTypes = await beasContext.AbsenceTypes
                .AsNoTracking()
                .ToListAsync();
            var absenceTypesById = absenceTypes
                .GroupBy(t => t.AbsenceReasonId.Trim())
                .ToDictionary(g => g.Key, g => g.First());

            var attendanceRows = await beasContext.AttendanceTimes
                .AsNoTracking()
                .Where(x => x.PersId != null
                    && x.PersId.Trim() == trimmedPersId
                    && x.VonDat >= attendanceStart
                    && x.VonDat < attendanceEnd)
                .ToListAsync();

            return new FdcDataSet
            {
                Person = person,
                SpecialShifts = specialShifts,
                ShiftModels = shiftModels,
                DayTemplateByDate = dayTemplateByDate,
                WorkdayPercentByDate = workdayPercentByDate,
                HolidayDates = holidayDates,
                ShiftsById = shiftsById,
                WorkHours = workHours,
                RulesById = rulesById,
                Absences = absences,
                AbsenceTypesById = absenceTypesById,
                AttendanceRows = attendanceRows
            };
        }
    }
}
