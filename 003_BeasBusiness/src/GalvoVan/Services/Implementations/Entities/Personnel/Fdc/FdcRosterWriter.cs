/*
 * Recomputes and stores one person's roster rows for a set of days. RewriteDaysAsync loads the
 * data once for the whole span, removes the stored rows for exactly those days, adds a newly
 * calculated row for each day that has a day template, and saves everything in one
 * SaveChangesAsync call.
 */
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;

/// <summary>Rebuilds a person's own Personnel_DayTime rows.</summary>
internal sealed class FdcRosterWriter
{
    private readonly BeasDbContext beasContext;

    public FdcRosterWriter(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public static IEnumerable<DateTime> DayRange(DateTime from, DateTime to)
    {
        for (var day = from.Date; day <= to.Date; day = day.AddDays(1)) yield return day;
    }

    /// <summary>Rewrites (delete-then-recreate) the roster rows for the given days.</summary>
    public async Task RewriteDaysAsync(string persId, IEnumerable<DateTime> days)
    {
        var trimmed = persId.Trim();
        // Times are dropped and duplicates removed, so the first and last entries bound the load
        // and delete range.
        var daySet  = days.Select(d => d.Date).Distinct().OrderBy(d => d).ToList();
        if (trimmed.Length == 0 || daySet.Count == 0) return;
        var minDay = daySet[0];
        var maxDay = daySet[^1];

        var data     = await FdcDataSetLoader.LoadAsync(beasContext, trimmed, minDay, maxDay);
        var resolver = data.CreateResolver();
        var today    = DateTime.Today;
        var deleteEnd = maxDay.AddDays(1);

        // Rows are matched on the trimmed PersId, and only dates in daySet are removed, so gaps
        // inside the span keep their rows.
        var existing = await beasContext.PersonnelDayTimes
            .Where(t => t.PersId.Trim() == trimmed && t.DateId >= minDay && t.DateId < deleteEnd)
            .ToListAsync();
        beasContext.PersonnelDayTimes.RemoveRange(existing.Where(t => daySet.Contains(t.DateId.Date)));

        foreach (var day in daySet)
        {
            // A day without a template loses its old row and gets no new one.
            if (!data.DayTemplateByDate.ContainsKey(day)) continue;
            beasContext.PersonnelDayTimes.Add(FdcRosterCalculator.CalculateDay(
                data, resolver, trimmed, day, today));
        }

        await beasContext.SaveChangesAsync();
    }
}
