using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;

/// <summary>
/// Delete-first rewriter of the roster: for the given employee the existing rows of the
/// given days are removed, THEN the days that have a day template are computed and written.
/// </summary>
internal sealed class FdcRosterWriter(BeasBusiness.Data.BeasDbContext beasContext)
{
    /// <summary>
    /// Both ends are included and times are ignored. If from is after to, nothing is yielded.
    /// </summary>
    public static IEnumerable<DateTime> DayRange(DateTime from, DateTime to)
    {
        var day = from.Date;
        while (day <= to.Date)
        {
            yield return day;
            day = day.AddDays(1);
        }
    }

    public async Task RewriteDaysAsync(string persId, IEnumerable<DateTime> days)
    {
        var trimmed = persId.Trim();
        // Duplicates and time parts are removed, and the days are sorted so that the first and
        // last element bound the load and delete range.
        var daySet = days.Select(d => d.Date).Distinct().OrderBy(d => d).ToList();
        if (trimmed.Length == 0 || daySet.Count == 0)
        {
            return;
        }

        var (minDay, maxDay) = (daySet[0], daySet[^1]);
        var data = await FdcDataSetLoader.LoadAsync(beasContext, trimmed, minDay, maxDay);
        var resolver = data.CreateResolver();
        var today = DateTime.Today;

        // Load the rows of the covered range; only those of the requested days are removed.
        var deleteEnd = maxDay.AddDays(1);
        var existing = await beasContext.PersonnelDayTimes
            .Where(t => t.PersId.Trim() == trimmed && t.DateId >= minDay && t.DateId < deleteEnd)
            .ToListAsync();
        // Removal happens before the adds. A requested day without a day template therefore ends
        // with no row at all.
        beasContext.PersonnelDayTimes.RemoveRange(existing.Where(t => daySet.Contains(t.DateId.Date)));

        foreach (var day in daySet)
        {
            if (!data.DayTemplateByDate.ContainsKey(day)) // no day template
            {
                continue;
            }
            beasContext.PersonnelDayTimes.Add(FdcRosterCalculator.CalculateDay(data, resolver, trimmed, day, today));
        }

        // The removes and adds are saved in one SaveChanges call.
        await beasContext.SaveChangesAsync();
    }
}
