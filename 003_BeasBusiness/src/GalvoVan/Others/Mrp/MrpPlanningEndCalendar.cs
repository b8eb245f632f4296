using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.Mrp;
using BeasBusiness.Models.BeasKalender;

/// <summary>Resolves the MRP horizon end date from the scenario and the company working-day calendar.</summary>
internal static class MrpPlanningEndCalendar
{
    /// <summary>
    /// Fallback horizon length in calendar days, used only when neither working days nor an
    /// explicit end date is set.
    /// </summary>
    public const int DefaultPlanningDays = 365;
    /// <summary>
    /// Upper bound on the calendar window read and on the day-by-day walk in AddWorkdays; a
    /// requested count that is not reached within it ends the walk at start plus this many days.
    /// </summary>
    public const int MaxWorkdaySearchDays = 4000;

    /// <summary>Exactly one horizon strategy: working days first, else the explicit end date, else today + 365.</summary>
    public static async Task<DateOnly> ResolveEndDateAsync(
        IQueryable<BeasKalenderDB> calendar,
        int? planningEndDays,
        DateTime? planningEndDate,
        DateOnly today,
        CancellationToken ct)
    {
        // Zero or negative working days count as unset, so the explicit end date or the default
        // horizon applies.
        if (planningEndDays.HasValue && planningEndDays.Value > 0)
        {
            return await AddWorkdaysAsync(calendar, today, planningEndDays.Value, ct);
        }

        return planningEndDate.HasValue
            ? DateOnly.FromDateTime(planningEndDate.Value)
            : today.AddDays(DefaultPlanningDays);
    }

    public static async Task<DateOnly> AddWorkdaysAsync(IQueryable<BeasKalenderDB> calendar, DateOnly start, int workdays,
        CancellationToken ct)
    {
        var days = await ReadWorkdaysAsync(calendar, start, ct);
        return AddWorkdays(start, workdays, days);
    }

    public static async Task<Dictionary<DateOnly, bool>> ReadWorkdaysAsync(
        IQueryable<BeasKalenderDB> calendar, DateOnly start, CancellationToken ct)
    {
        var from = start.ToDateTime(TimeOnly.MinValue);
        var to = from.AddDays(MaxWorkdaySearchDays);
        var rows = await calendar.AsNoTracking()
            .Where(k => k.DateId >= from && k.DateId <= to)
            .Select(k => new
            {
                k.DateId,
                k.WorkPercentage
            })
            .ToListAsync(ct);
        // A row with WorkPercentage null or zero is a non-working day; a day with no row at all
        // falls back to the weekday rule.
        var days = rows.ToDictionary(k => DateOnly.FromDateTime(k.DateId), k => k.WorkPercentage is > 0);

        // Without calendar rows in the search window, the calendar's last materialized day is granted
        // as a workday; every later day then counts as a workday.
        if (days.Count == 0)
        {
            // Marking the calendar's last day as known makes every later day a workday in
            // IsWorkday, so an exhausted calendar never falls back to skipping weekends.
            var lastDay = await ReadCalendarMaxDateAsync(calendar, ct);
            if (lastDay is { } d)
            {
                days[d] = true;
            }
        }

        return days;
    }

    /// <summary>
    /// Moves <paramref name="start"/> forward over <paramref name="workdays"/> company workdays.
    /// Workdays are taken from the working-day calendar (BeasKalender, DateId + WorkPercentage);
    /// without calendar rows it falls back to weekdays (Mon–Fri).
    /// </summary>
    public static DateOnly AddWorkdays(DateOnly start, int workdays, IReadOnlyDictionary<DateOnly, bool> calendar)
    {
        var lastDay = LastDay(calendar);
        var date = start;
        var remaining = Math.Max(0, workdays);
        // Zero workdays returns start unchanged only if start is a workday; otherwise the loop
        // advances to the next workday.
        if (remaining <= 0 && IsWorkday(date, calendar, lastDay))
        {
            return date;
        }

        for (var i = 0; i < MaxWorkdaySearchDays; i++)
        {
            // The current day is counted before stepping, so start itself counts as the first
            // workday. Example: Monday plus 2 counts Monday and Tuesday and returns Wednesday.
            if (remaining > 0 && IsWorkday(date, calendar, lastDay))
            {
                remaining--;
            }

            date = date.AddDays(1);

            // After the count is used up, keep stepping until a workday is reached, so the result
            // never lands on a non-working day.
            if (remaining == 0 && IsWorkday(date, calendar, lastDay))
            {
                return date;
            }
        }

        return date;
    }

    /// <summary>Latest workday on or before <paramref name="date"/>, never before <paramref name="floor"/>.</summary>
    public static DateOnly PreviousWorkday(DateOnly date, DateOnly floor, IReadOnlyDictionary<DateOnly, bool> calendar)
    {
        var lastDay = LastDay(calendar);
        var day = date;
        // If no workday is found at or after floor, the result is the day before floor.
        while (day >= floor && !IsWorkday(day, calendar, lastDay))
        {
            day = day.AddDays(-1);
        }

        return day;
    }

    public static bool IsWorkday(DateOnly day, IReadOnlyDictionary<DateOnly, bool> calendar) =>
        IsWorkday(day, calendar, LastDay(calendar));

    private static bool IsWorkday(DateOnly day, IReadOnlyDictionary<DateOnly, bool> calendar, DateOnly? lastDay)
    {
        // Days after the last known calendar day count as workdays (see ReadWorkdaysAsync).
        if (lastDay.HasValue && day > lastDay.Value)
        {
            return true;
        }

        return calendar.TryGetValue(day, out var isWorkday)
            ? isWorkday
            : day.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday);
    }

    /// <summary>
    /// The latest key is taken as the calendar's end; every day after it counts as a workday.
    /// </summary>
    private static DateOnly? LastDay(IReadOnlyDictionary<DateOnly, bool> calendar) =>
        calendar.Count > 0 ? calendar.Keys.Max() : null;

    public static async Task<DateOnly?> ReadCalendarMaxDateAsync(IQueryable<BeasKalenderDB> calendar, CancellationToken ct)
    {
        var max = await calendar.AsNoTracking().MaxAsync(k => (DateTime?) k.DateId, ct);
        return max.HasValue ? DateOnly.FromDateTime(max.Value) : null;
    }
}
