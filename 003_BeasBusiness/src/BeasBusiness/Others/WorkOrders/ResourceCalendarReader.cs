using System.Collections.Concurrent;
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.ResourceGroup;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Resolves what a resource is available for on a given day: the day's
/// capacity hours and machine/person count, the production window, and the
/// minutes by which the day's resource time exceeds its capacity.
/// </summary>
/// <remarks>
/// A day with a calendar row uses that row's values. A day without one
/// inherits the resource's master data, limited by the configured production
/// window, with no carry-over.
/// Days are resolved and cached within the run so the per-day worker calls
/// stay cheap.
/// </remarks>
public class ResourceCalendarReader
{
    /// <summary>
    /// Defaults for blank fields of a calendar row: the target hours and the
    /// machine/person count.
    /// </summary>
    private const decimal DefaultTargetHours = 8;
    private const decimal DefaultMachineOrPersonCount = 1;

    /// <summary>Capacity of a full day, in hours.</summary>
    private const decimal FullDayHours = 24;

    /// <summary>Minutes in a full day: the most capacity can occupy and the top of the default window.</summary>
    private const int DayEnd = 24 * 60;
    private readonly BeasDbContext beasContext;

    /// <summary>Day data read from the calendar.</summary>
    private sealed record CalendarRow(decimal? CapacityHoursPerDay, decimal? MachinePersonCount,
        int? DayStart, int? DayEnd, decimal? ResourceTime);

    /// <summary>Inherited day data read from the resource master.</summary>
    private sealed record MasterRow(decimal? CapacityHoursPerDay, decimal? MachinePersonCount);

    /// <summary>Setup variable holding the production-window start.</summary>
    private const string ProductionStartFromTimeKey = "kdabrabrufv_zeit";

    /// <summary>Setup variable holding the production-window end.</summary>
    private const string ProductionEndTillTimeKey = "kdabrabruf_zeit";

    /// <summary>
    /// Shared by GetDayAsync and GetDay, so a day resolved by one is returned unchanged by the
    /// other. It is never cleared for the life of the instance.
    /// </summary>
    private readonly Dictionary<(string, string), ResourceCalendarDay> cache = new();

    private bool preloaded;
    private int preloadedWindowStart;
    private int preloadedWindowEnd;
    private readonly Dictionary<(string Resource, string Date), CalendarRow?> preloadedDays = new();
    private readonly Dictionary<string, MasterRow?> preloadedMasters = new();
    public ResourceCalendarReader(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>Cache keys are case-insensitive and trimmed.</summary>
    private static string Key(string resource) => (resource ?? string.Empty).Trim().ToLowerInvariant();


    public async Task<ResourceCalendarDay> GetDayAsync(string resource, DateTime date, CancellationToken ct = default)
    {
        // Only the calendar date is in the key, so different times on the same day share one
        // entry. The key is built before any query, so a repeat call costs nothing.
        var cacheKey = (Key(resource), date.ToString("yyyyMMdd"));
        if (cache.TryGetValue(cacheKey, out var cached))
            return cached;

        var calendar = await ReadCalendarRowAsync(resource, date, ct);
        // The master row is read only when no calendar row exists, so a calendar day never mixes
        // in master values. GetDay follows the same rule.
        var master = calendar is null ? await ReadMasterRowAsync(resource, ct) : null;
        var windowStart = await ReadMinutesFromSetupAsync(ProductionStartFromTimeKey, ct);
        var windowEnd = await ReadMinutesFromSetupAsync(ProductionEndTillTimeKey, ct);
        var day = Resolve(calendar, master, windowStart, windowEnd);
        cache[cacheKey] = day;

        return day;
    }

    /// <summary>
    /// Bulk-loads every resource's calendar day and inherited master data for
    /// the horizon in two queries, so the synchronous <see cref="GetDay"/>
    /// lookups the per-day worker makes never query per cell. Days inside the
    /// horizon without a row inherit the loaded master data — exactly what
    /// <see cref="GetDayAsync"/> does per day, by bulk read.
    /// </summary>
    public async Task PreloadAsync(IReadOnlyCollection<string> resources, DateTime fromDate, DateTime toDate,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(resources);

        preloadedWindowStart = await ReadMinutesFromSetupAsync(ProductionStartFromTimeKey, ct);
        preloadedWindowEnd = await ReadMinutesFromSetupAsync(ProductionEndTillTimeKey, ct);
        // Set before the empty check, so GetDay still works after preloading an empty set. Every
        // day then resolves from the window and defaults.
        preloaded = true;

        if (resources.Count == 0)
            return;

        var from = fromDate.Date;
        var to = toDate.Date;

        var rows = await beasContext.ResourceCalendars.AsNoTracking()
            .Where(c => c.ResourceType == "" && resources.Contains(c.Resource)
                        && c.DateId >= from && c.DateId <= to)
            .Select(c => new
            {
                c.Resource, c.DateId, c.CapacityHoursPerDay, c.MachinePersonCount,
                c.DayStart, c.DayEnd, c.ResourceTime
            })
            .ToListAsync(ct);

        // Days are keyed the same way as the cache. If two rows map to one key after trimming and
        // lower-casing, the later one replaces the earlier.
        foreach (var row in rows)
            preloadedDays[(Key(row.Resource), row.DateId.ToString("yyyyMMdd"))] =
                new CalendarRow(row.CapacityHoursPerDay, row.MachinePersonCount,
                    row.DayStart, row.DayEnd, row.ResourceTime);

        // Master rows are loaded for every requested resource, even those with full calendar
        // coverage, because any day outside the loaded rows falls back to them.
        var masters = await beasContext.Resources.AsNoTracking()
            .Where(r => resources.Contains(r.Code))
            .Select(r => new { r.Code, r.CapacityHoursPerDay, r.MachinePersonCount })
            .ToListAsync(ct);

        foreach (var master in masters)
            preloadedMasters[Key(master.Code)] = new MasterRow(master.CapacityHoursPerDay, master.MachinePersonCount);
    }

    /// <summary>
    /// Synchronous read, served from the bulk preload. Requires
    /// <see cref="PreloadAsync"/> to have run first — otherwise every day would
    /// silently resolve from master data instead of the calendar.
    /// </summary>
    public ResourceCalendarDay GetDay(string resource, DateTime date)
    {
        if (!preloaded)
            throw new InvalidOperationException(
                "PreloadAsync must run before GetDay — otherwise every day would silently resolve from master data instead of the calendar.");

        var resourceKey = Key(resource);
        var cacheKey = (resourceKey, date.ToString("yyyyMMdd"));
        if (cache.TryGetValue(cacheKey, out var cached))
            return cached;

        // A day with no loaded row leaves the calendar null, including dates outside the preloaded
        // horizon. Such days resolve from master data.
        preloadedDays.TryGetValue(cacheKey, out var calendar);
        MasterRow? master = null;
        if (calendar is null)
            preloadedMasters.TryGetValue(resourceKey, out master);

        var day = Resolve(calendar, master, preloadedWindowStart, preloadedWindowEnd);
        cache[cacheKey] = day;

        return day;
    }

    private async Task<CalendarRow?> ReadCalendarRowAsync(string resource, DateTime date, CancellationToken ct)
    {
        DateTime dateOnly = date.Date;
        return await this.beasContext.ResourceCalendars.AsNoTracking()
            .Where(c => c.ResourceType == ""
                        && c.Resource == resource
                        && c.DateId == dateOnly)
            .Select(c => new CalendarRow(
                c.CapacityHoursPerDay,
                c.MachinePersonCount,
                c.DayStart,
                c.DayEnd,
                c.ResourceTime))
            .FirstOrDefaultAsync(ct);
    }

    private async Task<MasterRow?> ReadMasterRowAsync(string resource, CancellationToken ct)
    {
        return await this.beasContext.Resources.AsNoTracking()
            .Where(r => r.Code == resource)
            .Select(r => new MasterRow(r.CapacityHoursPerDay, r.MachinePersonCount))
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// With a calendar row, blank cells fall back to the defaults (8 target
    /// hours, 1 machine/person) and the carry-over is the resource time beyond
    /// the capacity. Without one, the master capacity is capped at 24 hours and
    /// at the configured production window (a zero window end reads as the end
    /// of the day), falling back to a full day if nothing is set.
    /// </summary>
    private static ResourceCalendarDay Resolve(CalendarRow? calendar, MasterRow? master,
        int setupWindowStart, int setupWindowEnd)
    {
        decimal hours;
        decimal count;
        int start;
        int end;
        int carryOverMinutes = 0;
        if (calendar is not null)
        {
            hours = calendar.CapacityHoursPerDay ?? DefaultTargetHours;
            count = calendar.MachinePersonCount ?? DefaultMachineOrPersonCount;
            // Blank start and end both become 0, which sends the row into the noon-centered
            // default below.
            start = calendar.DayStart ?? 0;
            end = calendar.DayEnd ?? 0;
            // Resource time beyond capacity, in minutes, truncated toward zero by the cast. For
            // example, resource time 10 h against 8 h of capacity gives 120. A blank resource time
            // gives 0, and one below capacity gives a negative value.
            carryOverMinutes = (int)(((calendar.ResourceTime ?? hours) - hours) * 60);
        }
        else
        {
            hours = master?.CapacityHoursPerDay ?? 0;
            count = master?.MachinePersonCount ?? 0;
            if (master is not null)
                hours = Math.Min(FullDayHours, hours);
            // A missing master row or a zero or negative master capacity reads as a full day
            // before the window cap applies.
            if (hours <= 0)
                hours = FullDayHours;

            start = setupWindowStart;
            end = setupWindowEnd;
            if (end == 0)
                end = DayEnd;
            // The window limits capacity. For example, 06:00–18:00 (360–1080) allows at most 12 h
            // even when the master says 16. A window whose end is before its start gives negative
            // hours.
            hours = Math.Min((end - start) / 60m, hours);
            // Only an exactly zero result is replaced. A negative value from a reversed window
            // passes through.
            if (hours == 0)
                hours = FullDayHours;
            // A blank or zero count means one machine or person.
            if (count == 0)
                count = DefaultMachineOrPersonCount;
        }

        // No window configured and none stored: the shift is centered on
        // noon — 12h runs 06:00–18:00, 24h covers the whole day.
        if (start == 0 && end == 0)
        {
            // For example, 8 h gives start 480 and end 960. Hours above 24 cannot occur here on
            // the master path, but a calendar row can carry them; the start then clamps at 0 and
            // the end at 1440.
            start = ToMinutes(Math.Max(0m, (12 - hours / 2) * 60));
            end = ToMinutes(Math.Min(start + hours * 60, DayEnd));
        }

        // The capacity wins over the stored window: when the two disagree the
        // window's end is moved to fit the capacity (pushed back into the day
        // if it runs past midnight).
        var stretchMinutes = hours * 60;
        var windowMinutes = end - start;
        if (windowMinutes != stretchMinutes)
        {
            // Shifts only the end by the difference. For example, a 06:00–16:00 window (360–960)
            // with 12 h of capacity gets end 1080. If the end passes 1440, the overflow is taken
            // off the start instead, clamped at 0. For example, start 720 with 14 h gives end
            // 1560, which becomes 600–1440.
            end = ToMinutes(end + stretchMinutes - windowMinutes);
            if (end > DayEnd)
            {
                start -= end - DayEnd;
                end = DayEnd;
                start = Math.Max(start, 0);
            }
        }

        return new ResourceCalendarDay(hours, count, start, end, carryOverMinutes);
    }

    /// <summary>Rounds to whole minutes.</summary>
    private static int ToMinutes(decimal minutes) => SchedulingTime.RoundToMinutes(minutes);

    /// <summary>
    /// A time setting as minutes into the day, or 0 when unset or unparseable.
    /// </summary>
    private async Task<int> ReadMinutesFromSetupAsync(string variableId, CancellationToken ct)
    {
        var value = (await this.beasContext.BeasSysSetup.AsNoTracking()
            .Where(s => s.VariableId.Trim() == variableId && s.User.Trim() == "")
            .Select(s => s.Value)
            .FirstOrDefaultAsync(ct))?.Trim();

        // For example, "08:30" gives 510. A blank value, a missing row or unparseable text gives
        // 0, which Resolve treats as no window start or no window end.
        return TimeSpan.TryParse(value, out var time) ? (int)time.TotalMinutes : 0;
    }
}
