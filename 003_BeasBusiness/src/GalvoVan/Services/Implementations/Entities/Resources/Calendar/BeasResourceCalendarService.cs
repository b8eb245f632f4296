using BeasBusiness.Data;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.FactoryCalendar;
using BeasBusiness.Models.Resource.LayerPlan;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.Resource.ResourcePlanning;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace BeasBusiness.Services.Implementations.Entities.Resources.Calendar;

/// <summary>
/// Per-day resource capacity recomputation.
/// <see cref="RegenerateAsync"/> rebuilds a resource's calendar rows over a
/// date range; <see cref="AggregateGroupAsync"/> re-aggregates a
/// capacity-planning group per day.
/// </summary>
public class BeasResourceCalendarService : IBeasResourceCalendarService
{
    private readonly BeasDbContext beasContext;

    /// <summary>
    /// Horizon used when the factory calendar has no day after the start date.
    /// </summary>
    private const int DefaultHorizonDays = 365;

    /// <summary>
    /// Decimal scale the computed calendar columns are rounded to before they
    /// are written.
    /// </summary>
    private const int ColumnScale = 6;

    /// <summary>
    /// Marker date for downtimes without an end, shared with the rest of the
    /// system via <see cref="InterruptionSentinel"/>.
    /// </summary>
    private static readonly DateTime IndefiniteSentinel = InterruptionSentinel.IndefiniteEnd;

    /// <summary>
    /// Per-day aggregate of a group's member rows, returned by
    /// <see cref="BuildChildAggregatesQuery"/>.
    /// </summary>
    internal sealed class GroupAggregate
    {
        public DateTime DateId { get; set; }
        public decimal SumWeighted { get; set; }
        public decimal SumAnzmasch { get; set; }
        public int? FirstKW { get; set; }
    }

    public BeasResourceCalendarService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// End of the recompute window: the latest factory calendar day when it lies
    /// after <paramref name="fromDate"/>, otherwise <paramref name="fromDate"/>
    /// plus <see cref="DefaultHorizonDays"/>.
    /// </summary>
    public async Task<DateTime> GetHorizonEndAsync(DateTime fromDate)
    {
        var from = fromDate.Date;
        var latestCalendarDay = await beasContext.FactoryCalendars
            .AsNoTracking()
            .MaxAsync(c => (DateTime?)c.DateId);

        // A calendar whose last day is on or before the start falls back to the default horizon,
        // so the window is never empty.
        return latestCalendarDay.HasValue && latestCalendarDay.Value.Date > from
            ? latestCalendarDay.Value.Date
            : from.AddDays(DefaultHorizonDays);
    }

    public async Task RegenerateAsync(
        string resourceCode,
        DateTime fromDate,
        DateTime toDate,
        string currentUser,
        bool aggregateGroup = true)
    {
        var resource = await beasContext.Resources.AsNoTracking().FirstOrDefaultAsync(r => r.Code == resourceCode);
        if (resource is null) return;
        var from = fromDate.Date;
        // A range that ends before it starts is replaced by a window of 300 days from the start.
        var to = toDate.Date < from ? from.AddDays(300) : toDate.Date;

        await InTransactionAsync(() => RegenerateRowsAsync(resource, resourceCode, from, to, aggregateGroup));
    }

    /// <summary>
    /// Body of <see cref="RegenerateAsync"/>, run inside <see cref="InTransactionAsync"/>.
    /// </summary>
    private async Task RegenerateRowsAsync(
        ResourceDB resource,
        string resourceCode,
        DateTime from,
        DateTime to,
        bool aggregateGroup)
    {
        // Remove existing per-resource rows in the range (ResourceType "").
        await DeleteRowsAsync(BuildResourceRowsQuery(resourceCode, from, to));

        // A real child (not a group placeholder), capacity-planning-relevant resource.
        var isGroupPlaceholder =
            string.Equals(resource.IsGroupResource?.Trim(), "J", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(resource.IsGroupResource?.Trim(), "Y", StringComparison.OrdinalIgnoreCase);
        // A null CapacityPlanning counts as 1, meaning relevant.
        var cr = (resource.CapacityPlanning ?? 1) == 1;

        // Placeholders and non-relevant resources only have their rows deleted. The group is still
        // re-aggregated afterwards so their old contribution disappears.
        if (!isGroupPlaceholder && cr)
        {
            var rows = await BuildRowsForResourceAsync(resource, from, to);
            if (rows.Count > 0)
            {
                beasContext.ResourceCalendars.AddRange(RoundedToColumnScale(DistinctByKey(rows)));
            }
        }

        // The child rows must be saved before aggregation, because BuildChildAggregatesQuery reads
        // them from the database.
        await beasContext.SaveChangesAsync();

        // A member's recompute also refreshes its group's aggregate rows, unless
        // the caller turns this off.
        var group = resource.Group?.Trim();
        if (aggregateGroup && !string.IsNullOrEmpty(group))
        {
            await AggregateGroupRowsAsync(group, from, to);
        }
    }

    public async Task RecomputeAsync(string resourceCode, string currentUser)
    {
        var rows = await beasContext.ResourceCalendars
            .Where(c => c.ResourceType == "" && c.Resource == resourceCode)
            .ToListAsync();
        if (rows.Count == 0) return;

        foreach (var r in rows)
        {
            // Restore the gross capacity and clear the interruption time.
            if (r.ResourceTime is null && (r.InterruptionTime ?? 0) == 0)
                r.ResourceTime = r.CapacityHoursPerDay;
            r.CapacityHoursPerDay = r.ResourceTime ?? r.CapacityHoursPerDay;
            r.InterruptionTime = 0;
        }

        await beasContext.SaveChangesAsync();

        // ── Downtime net pass ─────────────
        // Active, non-tool downtimes with a bounded end are subtracted from the
        // days they cover; days are located by their own date.
        var downtimes = await beasContext.ResourceDowntimes.AsNoTracking()
            .Where(d => d.ResourceCode == resourceCode && (d.StatusId ?? 0) < 2
                && (d.ResourceType == null || d.ResourceType.ToLower() != "tool"))
            .Where(d => d.DateFrom != null && d.DateTo != null && d.DateTo.Value.Year != IndefiniteSentinel.Year)
            .OrderBy(d => d.DateFrom)
            .ToListAsync();

        if (downtimes.Count > 0)
        {
            // Keyed by calendar date. ToDictionary throws if two rows for this resource share a
            // date. DistinctByKey keeps the rows written by RegenerateRowsAsync unique per date.
            var rowByDate = rows.ToDictionary(r => r.DateId.Date);
            // Lower bound for clipping. No downtime start that the filter admits is moved by it
            // before the first end is recorded.
            var cursorFloor = new DateTime(1900, 1, 1);

            foreach (var d in downtimes)
            {
                var s = d.DateFrom!.Value;
                var e = d.DateTo!.Value;
                // Downtimes are walked in start order, and cursorFloor is the latest end seen so
                // far. A start that falls before it is moved up to it so an overlapping stretch is
                // not subtracted twice. This relies on the OrderBy(DateFrom) above.
                if (s < cursorFloor) s = cursorFloor;   // skip overlap already subtracted
                if (s >= e)         // zero/negative-width window — nothing to subtract
                {
                    // A downtime that is empty after clipping can still push the floor forward
                    // when its end lies past it.
                    if (e > cursorFloor) cursorFloor = e;
                    continue;
                }

                for (var date = s.Date; date <= e.Date; date = date.AddDays(1))
                {
                    if (!rowByDate.TryGetValue(date, out var day)) continue;

                    var (shiftStart, shiftEnd) = ResolveShiftWindow(day);
                    // Minutes of the day the downtime covers on this date: from its start time on
                    // the first day, else 0, to its end time on the last day, else 1440. A
                    // downtime from 22:00 to 02:00 next day gives 1320-1440 on the first date and
                    // 0-120 on the second.
                    var sM = date == s.Date ? (int)s.TimeOfDay.TotalMinutes : 0;
                    var eM = date == e.Date ? (int)e.TimeOfDay.TotalMinutes : 24 * 60;
                    var downSpan = eM - sM;
                    // Only the part of the downtime inside the shift window reduces capacity.
                    // Shift 480-960 with a downtime 900-1080 overlaps 60 minutes, so 1 hour comes
                    // off.
                    var overlap = Math.Max(0, Math.Min(shiftEnd, eM) - Math.Max(shiftStart, sM));
                    // InterruptionTime records the whole downtime span on this date, including
                    // minutes outside the shift, so it can exceed the capacity actually removed.
                    day.InterruptionTime = (day.InterruptionTime ?? 0) + downSpan;
                    var gross = (day.CapacityHoursPerDay ?? 0) - overlap / 60m;
                    day.CapacityHoursPerDay = gross < 0 ? 0 : gross;
                }
                if (e > cursorFloor) cursorFloor = e;
            }

            RoundedToColumnScale(rows);
            await beasContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Builds a resource's per-day rows from its (possibly inherited) layer plan,
    /// its planning overrides and the factory calendar.
    /// </summary>
    private async Task<List<ResourceCalendarDB>> BuildRowsForResourceAsync(ResourceDB resource, DateTime fromDate, DateTime toDate)
    {
        var resourceCode = resource.Code.Trim();
        var baseSollkapa = resource.CapacityHoursPerDay ?? 0m;
        var baseAnzmasch = resource.MachinePersonCount ?? 0m;

        // ── Effective layer plan ──
        // Inherit from the group's own placeholder LayerPlan when the
        // resource's is blank.
        var effectiveLayerPlan = resource.LayerPlan?.Trim();
        if (string.IsNullOrEmpty(effectiveLayerPlan) && !string.IsNullOrEmpty(resource.Group))
        {
            var groupCode = resource.Group.Trim();
            var placeholder = await beasContext.Resources.AsNoTracking()
                .FirstOrDefaultAsync(r => r.Group == groupCode && (r.IsGroupResource == "J" || r.IsGroupResource == "Y"));
            // The placeholder is looked up by the untrimmed... note that the query compares Group
            // with the trimmed code. With no placeholder, or a placeholder without a plan, the
            // effective plan is null and only the resource's own values apply.
            effectiveLayerPlan = placeholder?.LayerPlan?.Trim();
        }

        int? calendarId = null;
        var layerPositions = new Dictionary<string, ResourceLayerPlanPosDB>();
        if (!string.IsNullOrEmpty(effectiveLayerPlan))
        {
            var header = await beasContext.ResourceLayerPlans.AsNoTracking().FirstOrDefaultAsync(x => x.LayerPlan == effectiveLayerPlan);
            calendarId = header?.CalendarId;
            var positions = await beasContext.ResourceLayerPlanPositions.AsNoTracking().Where(p => p.LayerPlan == effectiveLayerPlan).ToListAsync();
            // Positions are keyed by the trimmed DayPatternId and compared case-insensitively.
            // ToDictionary throws if two positions of one plan trim to the same pattern.
            layerPositions = positions.ToDictionary(p => p.DayPatternId.Trim(), p => p, StringComparer.OrdinalIgnoreCase);
        }


        // ── Day calendar for the window ──
        var toExclusive = toDate.Date.AddDays(1);
        var days = await beasContext.FactoryCalendars.AsNoTracking()
            .Where(c => c.DateId >= fromDate && c.DateId < toExclusive)
            .OrderBy(c => c.DateId)
            .ToListAsync();

        // ── ResourcePlanning overrides for this resource ──
        var planningRows = await beasContext.ResourcePlannings.AsNoTracking()
            .Where(p => p.Resource == resourceCode && p.DateFrom < toExclusive && p.DateTo >= fromDate)
            .ToListAsync();

        var list = new List<ResourceCalendarDB>(days.Count);
        foreach (var day in days)
        {
            // Base shift capacity comes from the resource' own values, optionally
            // overridden by the layer-plan position's day-time window.
            var sollkapa = baseSollkapa;
            var anzmasch = baseAnzmasch;
            int? dayStart = 0, dayEnd = 0;
            var layerPlanUsed = string.Empty;
            var checkCalendar = true;

            if (!string.IsNullOrEmpty(effectiveLayerPlan))
            {
                var dayKey = day.DayPatternId.Trim();
                if (layerPositions.TryGetValue(dayKey, out var pos))
                {
                    var start = pos.DayStart ?? 0;
                    var end = pos.DayEnd ?? 0;
                    var hours = (end - start) / 60m;
                    // A position with no usable time span falls back to the resource's own hours
                    // before the percentage is applied. For example, 7.5 h at 80 % gives 6 h.
                    if (hours <= 0) hours = baseSollkapa;
                    // For example, a position from 360 to 840 minutes gives 8 h, and at 50 % that
                    // is 4 h.
                    sollkapa = hours * ((pos.CapacityHoursPerDayPercent ?? 100m) / 100m);
                    anzmasch = baseAnzmasch * ((pos.MachinePersonCountPercent ?? 100m) / 100m);
                    dayStart = start;
                    dayEnd = end;
                    layerPlanUsed = effectiveLayerPlan!;
                }
            }

            // Planning override (first matching interval wins)
            var ov = planningRows.FirstOrDefault(p =>
                p.DateFrom.Date <= day.DateId.Date && p.DateTo.Date >= day.DateId.Date);
            if (ov is not null)
            {
                // An override replaces the layer-plan values completely, including the day window.
                // Missing values become 0, not the resource's own values.
                sollkapa = ov.CapacityHoursPerDay ?? 0m;
                anzmasch = ov.MachinePersonCount ?? 0m;
                layerPlanUsed = "*";
                // Calendar percentages are applied only when CheckCalendar is set to something
                // other than N. A blank or null value counts as N and skips them.
                if (string.Equals(ov.CheckCalendar?.Trim() ?? "N", "N", StringComparison.OrdinalIgnoreCase))
                    checkCalendar = false;
                dayStart = ov.DayStartMinutes ?? 0;
                dayEnd = ov.DayEndMinutes ?? 0;
            }

            var gross = sollkapa;
            var pct = 100;
            if (checkCalendar)
            {
                // The percentage comes from the column chosen by the layer plan's CalendarId. With
                // no layer plan, calendarId stays null and the plain CapacityPercent is used.
                pct = ResolveCalendarPercent(day, calendarId);
                sollkapa = sollkapa * pct / 100m;
                gross = gross * pct / 100m;
            }

            // Cap the capacity at the day's declared time window.
            var winStart = (dayStart ?? 0) / 60m;
            // A DayEnd of 0 means the window runs to midnight, so a day with neither start nor end
            // allows up to 24 hours.
            var winEnd = dayEnd == 0 ? 24m : (decimal)dayEnd! / 60m;
            // An end before the start gives a zero-width window, which caps capacity to 0.
            if (winEnd < winStart) winEnd = winStart;
            var winHours = winEnd - winStart;
            // The window caps both the net and the gross value. A 10-hour capacity in a
            // 06:00-14:00 window is stored as 8 for both.
            if (winHours < sollkapa)
            {
                sollkapa = winHours;
                gross = winHours;
            }

            list.Add(new ResourceCalendarDB
            {
                ResourceType = string.Empty,
                Resource = resourceCode,
                DateId = day.DateId.Date,
                DayStart = dayStart,
                DayEnd = dayEnd,
                CapacityHoursPerDay = sollkapa,
                MachinePersonCount = anzmasch,
                Group = resource.Group?.Trim(),
                CalendarWeekId = (int)day.CalendarWeekId,
                InterruptionTime = 0,
                LayerPlan = layerPlanUsed,
                CalendarPercent = pct,
                ResourceTime = gross
            });
        }

        // Group aggregation runs separately, after these rows are saved.
        return list;
    }

    /// <summary>
    /// Per-day capacity weighted-average across the group's own non-placeholder
    /// rows, written into each capacity-planning placeholder (IsGroupResource
    /// J/Y, CapacityPlanning = 1) plus one group row (ResourceType "G").
    /// </summary>
    public Task AggregateGroupAsync(string groupCode, DateTime fromDate, DateTime toDate)
        => InTransactionAsync(() => AggregateGroupRowsAsync(groupCode, fromDate, toDate));

    /// <summary>
    /// Body of <see cref="AggregateGroupAsync"/>, run inside <see cref="InTransactionAsync"/>.
    /// </summary>
    private async Task AggregateGroupRowsAsync(string groupCode, DateTime fromDate, DateTime toDate)
    {
        var placeholders = await beasContext.Resources.AsNoTracking()
            .Where(r => r.Group == groupCode
                && (r.IsGroupResource == "J" || r.IsGroupResource == "Y")
                && (r.CapacityPlanning ?? 1) == 1)
            .ToListAsync();
        var placeholderCodes = placeholders.Select(p => p.Code.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Remove prior placeholder + group rows in range.
        await DeleteRowsAsync(BuildAggregateRowsQuery(groupCode, placeholderCodes, fromDate, toDate));

        // The deletion above still runs when no placeholders exist, which clears any stale group
        // row of type "G".
        if (placeholders.Count == 0) return;

        var groups = await BuildChildAggregatesQuery(groupCode, fromDate, toDate, placeholderCodes)
            .ToListAsync();

        if (groups.Count == 0) return;
        var rows = new List<ResourceCalendarDB>(groups.Count * (placeholders.Count + 1));

        foreach (var g in groups)
        {
            // This is a machine-count-weighted average of capacity. Members with 8 h × 2 and 4 h ×
            // 1 give 20 / 3 ≈ 6.67 h. A day whose total count is 0 gets 0.
            var weighted = g.SumAnzmasch > 0 ? g.SumWeighted / g.SumAnzmasch : 0;
            foreach (var placeholder in placeholders)
            {
                rows.Add(new ResourceCalendarDB
                {
                    ResourceType = string.Empty, Resource = placeholder.Code.Trim(),
                    DateId = g.DateId,
                    CapacityHoursPerDay = weighted, MachinePersonCount = g.SumAnzmasch,
                    Group = null,
                    CalendarWeekId = g.FirstKW,
                    InterruptionTime = 0, LayerPlan = string.Empty, ResourceTime = weighted
                });
            }
            rows.Add(new ResourceCalendarDB
            {
                ResourceType = "G", Resource = groupCode,
                DateId = g.DateId,
                CapacityHoursPerDay = weighted, MachinePersonCount = g.SumAnzmasch,
                Group = null,
                CalendarWeekId = g.FirstKW,
                InterruptionTime = 0, LayerPlan = string.Empty, ResourceTime = weighted
            });
        }

        beasContext.ResourceCalendars.AddRange(RoundedToColumnScale(DistinctByKey(rows)));
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// A resource's own rows (ResourceType "") in the date range; tracked, so
    /// <see cref="DeleteRowsAsync"/> can remove them.
    /// </summary>
    internal IQueryable<ResourceCalendarDB> BuildResourceRowsQuery(string resourceCode, DateTime fromDate, DateTime toDate)
    {
        var toExclusive = toDate.Date.AddDays(1);
        return beasContext.ResourceCalendars.Where(c =>
            c.ResourceType == "" && c.Resource == resourceCode
            && c.DateId >= fromDate && c.DateId < toExclusive);
    }

    /// <summary>
    /// Same composition as <see cref="BuildResourceRowsQuery"/> for the
    /// placeholders' own rows (<paramref name="placeholderCodes"/>) plus the
    /// group row itself (ResourceType "G").
    /// </summary>
    internal IQueryable<ResourceCalendarDB> BuildAggregateRowsQuery(
        string groupCode, IReadOnlyCollection<string> placeholderCodes, DateTime fromDate, DateTime toDate)
    {
        var toExclusive = toDate.Date.AddDays(1);
        return beasContext.ResourceCalendars.Where(c =>
            c.DateId >= fromDate && c.DateId < toExclusive
            && ((c.ResourceType == "" && placeholderCodes.Contains(c.Resource))
                || (c.ResourceType == "G" && c.Resource == groupCode)));
    }

    /// <summary>
    /// Per-day sums across the group's own member rows, excluding the
    /// placeholders' rows and the group row.
    /// </summary>
    internal IQueryable<GroupAggregate> BuildChildAggregatesQuery(
        string groupCode, DateTime fromDate, DateTime toDate, IReadOnlyCollection<string> placeholderCodes)
    {
        var toExclusive = toDate.Date.AddDays(1);

        return beasContext.ResourceCalendars.AsNoTracking()
            .Where(c => c.ResourceType != "G" && c.Group == groupCode
                && c.DateId >= fromDate && c.DateId < toExclusive
                && !placeholderCodes.Contains(c.Resource))
            .GroupBy(c => c.DateId.Date)
            .Select(g => new GroupAggregate
            {
                DateId = g.Key,
                SumWeighted = g.Sum(x => (x.CapacityHoursPerDay ?? 0) * (x.MachinePersonCount ?? 0)),
                SumAnzmasch = g.Sum(x => x.MachinePersonCount ?? 0),
                FirstKW = g.Min(x => x.CalendarWeekId)
            });
    }

    /// <summary>
    /// Deletes the query's rows: relational providers use set-based
    /// <c>ExecuteDeleteAsync</c>, non-relational ones load and
    /// <c>RemoveRange</c>.
    /// </summary>
    private async Task DeleteRowsAsync(IQueryable<ResourceCalendarDB> rows)
    {
        // ExecuteDeleteAsync runs straight against the database and bypasses the change tracker.
        // Entities already tracked for these rows are not marked as deleted.
        if (beasContext.Database.IsRelational())
        {
            await rows.ExecuteDeleteAsync();
            return;
        }

        var loaded = await rows.ToListAsync();
        if (loaded.Count == 0) return;
        beasContext.ResourceCalendars.RemoveRange(loaded);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// The day's percentage column selected by <paramref name="calendarId"/>
    /// (2-6), otherwise the plain <c>CapacityPercent</c>; 100 when empty.
    /// </summary>
    private static int ResolveCalendarPercent(FactoryCalendarDB day, int? calendarId)
    {
        int? pct = calendarId switch
        {
            2 => day.CapacityPercent2,
            3 => day.CapacityPercent3,
            4 => day.CapacityPercent4,
            5 => day.CapacityPercent5,
            6 => day.CapacityPercent6,
            _ => day.CapacityPercent
        };
        return pct ?? 100;
    }

    /// <summary>
    /// Shift window in minutes of the day for a calendar row: the explicit
    /// DayStart/DayEnd when present, otherwise the whole day; a missing end is
    /// 24:00, as when the row was built.
    /// </summary>
    private static (int Start, int End) ResolveShiftWindow(ResourceCalendarDB row)
    {
        var start = row.DayStart ?? 0;
        var end = row.DayEnd ?? 0;
        if (start <= 0 && end <= 0)
        {
            // With no start or end, the window is the whole day: 0 to 1440 minutes.
            start = 0;
            end = 24 * 60;
        }
        else if (end <= 0)
        {
            // With only a start, the window runs until 24:00, e.g. start 360 gives end 1440.
            end = 24 * 60;
        }
        return (start, end);
    }

    /// <summary>
    /// Runs <paramref name="work"/> inside a transaction. Skipped for
    /// non-relational providers, which have no transactions, and when a
    /// transaction is already open.
    /// </summary>
    private async Task InTransactionAsync(Func<Task> work)
    {
        // A nested call joins the caller's transaction, so RegenerateAsync's group aggregation
        // commits or rolls back together with the rows.
        if (!beasContext.Database.IsRelational() || beasContext.Database.CurrentTransaction is not null)
        {
            await work();
            return;
        }

        await using var tx = await beasContext.Database.BeginTransactionAsync();
        // If work throws, the transaction is disposed without a commit and the deletes are rolled
        // back.
        await work();
        await tx.CommitAsync();
    }

    /// <summary>
    /// Overwrites each row's time columns with their values rounded to
    /// <see cref="ColumnScale"/>.
    /// </summary>
    private static List<ResourceCalendarDB> RoundedToColumnScale(List<ResourceCalendarDB> rows)
    {
        foreach (var row in rows)
        {
            row.CapacityHoursPerDay = RoundedToColumnScale(row.CapacityHoursPerDay);
            row.MachinePersonCount = RoundedToColumnScale(row.MachinePersonCount);
            row.InterruptionTime = RoundedToColumnScale(row.InterruptionTime);
            // CalendarPercent is passed through the rounding as well, so it is presumably a
            // decimal column; rounding a whole-number percentage leaves it unchanged.
            row.CalendarPercent = RoundedToColumnScale(row.CalendarPercent);
            row.ResourceTime = RoundedToColumnScale(row.ResourceTime);
        }
        return rows;
    }

    /// <summary>
    /// Rounds <paramref name="value"/> to <see cref="ColumnScale"/> with
    /// <see cref="MidpointRounding.AwayFromZero"/>; <c>null</c> passes through
    /// unchanged.
    /// </summary>
    private static decimal? RoundedToColumnScale(decimal? value)
        => value is null ? null : Math.Round(value.Value, ColumnScale, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Keeps the last row per (ResourceType, Resource, DateId).
    /// </summary>
    private static List<ResourceCalendarDB> DistinctByKey(IEnumerable<ResourceCalendarDB> rows)
        => rows
            .GroupBy(r => new { r.ResourceType, r.Resource, r.DateId })
            .Select(g => g.Last())
            .ToList();
}
