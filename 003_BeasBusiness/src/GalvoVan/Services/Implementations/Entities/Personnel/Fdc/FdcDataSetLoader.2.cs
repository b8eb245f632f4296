/*
 * Loads every row that one person's evaluation needs for the days minDay to maxDay and packs them
 * into an FdcDataSet, reading everything without change tracking. Tables tied to the person are
 * matched by comparing each trimmed PersId with trimmedPersId, so the caller must pass an id that
 * is already trimmed. Calendar and holiday rows cover whole months around the range, and
 * attendance rows cover a widened window. Shift definitions, shift work hours, period rules and
 * absence types are loaded in full and indexed by trimmed key, and where several rows share a key
 * the first one is kept.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.BeasKalender;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.ShiftDefinition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;

internal static partial class FdcDataSetLoader
{
    public static async Task<FdcDataSet> LoadAsync(
        BeasDbContext beasContext,
        string trimmedPersId,
        DateTime minDay,
        DateTime maxDay)
    {
        // Person is null when no row matches the id.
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

        // Widens the range to whole calendar months with an exclusive end: minDay in March and
        // maxDay in May read from the first of March up to, but not including, the first of June.
        var calendarStart = new DateTime(minDay.Year, minDay.Month, 1);
        var calendarEnd = new DateTime(maxDay.Year, maxDay.Month, 1).AddMonths(1);
        var calendar = await beasContext.BeasKalenders
            .AsNoTracking()
            .Where(k => k.DateId >= calendarStart && k.DateId < calendarEnd)
            .ToListAsync();
        // Both maps are keyed by the date part only, and the first calendar row of each date
        // supplies the value; a missing work percentage becomes 0.
        var dayTemplateByDate = calendar
            .GroupBy(k => k.DateId.Date)
            .ToDictionary(g => g.Key, g => AttendanceEffectiveValueResolver.Trimmed(g.First().TagmusterId));
        var workdayPercentByDate = calendar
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

        var shifts = await beasContext.ShiftDefinitions.AsNoTracking().ToListAsync();
        var shiftsById = shifts
            .GroupBy(s => s.SchichtId.Trim())
            .ToDictionary(g => g.Key, g => g.First());
        var shiftWorkHours = await beasContext.ShiftWorkHours.AsNoTracking().ToListAsync();
        // Keyed by the trimmed (template, shift) pair, the same key that the windows map uses.
        var wageTypeByTemplateAndShift = shiftWorkHours
            .GroupBy(w => (Template: w.TagmusterId.Trim(), Shift: w.SchichtId.Trim()))
            .ToDictionary(g => g.Key, g => AttendanceEffectiveValueResolver.Trimmed(g.First().Wagetype));
        // Pairs for which FdcShiftWindows.From returns null are left out, so a failed lookup here
        // means no windows for that pair.
        var windowsByTemplateAndShift = shiftWorkHours
            .GroupBy(w => (Template: w.TagmusterId.Trim(), Shift: w.SchichtId.Trim()))
            .Select(g => (g.Key, Windows: FdcShiftWindows.From(g.First())))
            .Where(x => x.Windows is not null)
            .ToDictionary(x => x.Key, x => x.Windows!);

        var periodRules = await beasContext.PeriodRules.AsNoTracking().ToListAsync();
        var rulesById = periodRules
            .GroupBy(p => p.StdRglId.Trim())
            .ToDictionary(g => g.Key, g => FdcRoundingRule.From(g.First()));

        // Attendance rows run from two days before minDay up to, but not including, three days
        // after maxDay, so stamps just outside the range are available.
        var attendanceStart = minDay.AddDays(-2);
        var attendanceEnd = maxDay.AddDays(3);
        var absences = await beasContext.AbsenceTimes
            .AsNoTracking()
            .Where(a => a.PersId != null && a.PersId.Trim() == trimmedPersId)
            .ToListAsync();
        // All of the person's absences are loaded first and then filtered in memory. Rows without
        // Von are dropped, and an absence without Bis counts as the single day of Von. Any absence
        // that overlaps the range by date is kept.
        absences = absences.Where(a =>
                a.Von.HasValue
                && a.Von.Value.Date <= maxDay.Date
                && (a.Bis ?? a.Von).Value.Date >= minDay.Date)
            .ToList();
        var absenceTypes = await beasContext.AbsenceTypes.AsNoTracking().ToListAsync();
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
            WageTypeByTemplateAndShift = wageTypeByTemplateAndShift,
            WindowsByTemplateAndShift = windowsByTemplateAndShift,
            RulesById = rulesById,
            Absences = absences,
            AbsenceTypesById = absenceTypesById,
            AttendanceRows = attendanceRows
        };
    }
}
