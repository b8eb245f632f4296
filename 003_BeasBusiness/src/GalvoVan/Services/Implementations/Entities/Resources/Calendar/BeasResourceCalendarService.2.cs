/*
 * Builds per-day resource calendar rows from the factory calendar, layer plans and planning
 * overrides, rolls them up into group rows, and then subtracts open downtimes. RegenerateAsync
 * deletes a resource's rows in the range, rebuilds them through BuildRowsForResourceAsync, saves,
 * and then calls AggregateGroupAsync, which rebuilds the group's J/Y-flagged resources and its 'G'
 * row from the saved member rows. A day's capacity starts from the resource row, may be replaced
 * by a layer-plan position or a planning row, is scaled by one of six factory-calendar
 * percentages, and is clamped to the shift window. RecomputeAsync works on rows that are already
 * saved and subtracts each downtime's overlap with the shift window.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.FactoryCalendar;
using BeasBusiness.Models.Resource.LayerPlan;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.Calendar
{
    /// <summary>
    /// Regenerates the resource_calendars rows for a single eligible resource
    /// (and its group-aggregate row when the resource is a group member).
    /// </summary>
    public class BeasResourceCalendarService : IBeasResourceCalendarService
    {
        /// <summary>
        /// Every method uses this one context, so removals and additions are only written at each
        /// SaveChangesAsync call.
        /// </summary>
        private readonly BeasDbContext beasContext;

        private const int FallbackShiftHours = 8;
        /// <summary>
        /// Days added to the start date when the factory calendar has no later date than it.
        /// </summary>
        private const int DefaultHorizonDays = 365;

        /// <summary>
        /// Downtimes whose end falls in this value's year are left out of RecomputeAsync.
        /// </summary>
        private static readonly DateTime IndefiniteSentinel = InterruptionSentinel.IndefiniteEnd;

        public BeasResourceCalendarService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        //******************************************************************
        // Horizon = max(DateId) of FactoryCalendar,
        // fallback fromDate + 365.
        //******************************************************************
        public async Task<DateTime> GetHorizonEndAsync(DateTime fromDate)
        {
            // The time of day is dropped so that the comparison below works on whole days.
            var from = fromDate.Date;
            // The nullable cast makes MaxAsync return null on an empty table instead of throwing.
            var maxDate = await beasContext.FactoryCalendars
                .AsNoTracking()
                .MaxAsync(c => (DateTime?)c.DateId);

            // The calendar's last date is used only if it lies after the start; otherwise the
            // horizon is the start plus 365 days. For example, if the calendar ends before the
            // start date, the result is 365 days after the start.
            var horizonEnd = maxDate.HasValue && maxDate.Value.Date > from
                ? maxDate.Value.Date
                : from.AddDays(DefaultHorizonDays);

            return horizonEnd;
        }

        //******************************************************************
        // Regenerate rows for a single resource.
        //******************************************************************
        public async Task RegenerateAsync(string resourceCode, DateTime fromDate, DateTime toDate, string currentUser, bool aggregateGroup = true)
        {
            // A missing resource code makes the whole call do nothing, including group
            // aggregation.
            var resource = await beasContext.Resources
                .AsNoTracking()
                .FirstOrDefaultAsync(r => r.Code == resourceCode);

            if (resource == null)
            {
                return;
            }

            var from = fromDate.Date;
            var to = toDate.Date < from ? from.AddDays(DefaultHorizonDays - 65) : toDate.Date;

            // Drop existing rows.
            var existing = await beasContext.ResourceCalendars
                .Where(c => c.ResourceType == "" && c.Resource == resourceCode && c.DateId >= from && c.DateId <= to)
                .ToListAsync();

            // Rows are only marked for removal here, and the deletion is written at the save
            // below, together with the new rows.
            if (existing.Count > 0)
            {
                beasContext.ResourceCalendars.RemoveRange(existing);
            }

            // Either a J or a Y flag marks a group resource, ignoring case and surrounding spaces.
            // Such resources lose their rows here and get new ones only from AggregateGroupAsync.
            var isGroupResource = string.Equals(resource.IsGroupResource?.Trim(), "J", StringComparison.OrdinalIgnoreCase)
                               || string.Equals(resource.IsGroupResource?.Trim(), "Y", StringComparison.OrdinalIgnoreCase);

            // A null CapacityPlanning counts as 1, so only an explicit other value turns planning
            // off.
            var capacityPlanning = resource.CapacityPlanning.GetValueOrDefault(1) == 1;

            // Build new rows: only when resource is not a group resource AND participates in planning.
            if (!isGroupResource && capacityPlanning)
            {
                // When planning is off, the old rows are still deleted and nothing replaces them.
                var rows = await BuildRowsForResourceAsync(resource, from, to);
                if (rows.Count > 0)
                {
                    beasContext.ResourceCalendars.AddRange(rows);
                }
            }

            // This save must come before aggregation, because AggregateGroupAsync reads member
            // rows back from the database and would not see unsaved additions.
            await beasContext.SaveChangesAsync();

            // When aggregateGroup is false, callers can regenerate several members and aggregate
            // the group once at the end.
            var group = resource.Group?.Trim();
            if (aggregateGroup && !string.IsNullOrEmpty(group))
            {
                await AggregateGroupAsync(group, from, to);
            }
        }

        //******************************************************************
        // One day row per FactoryCalendar day in [from, to].
        //******************************************************************
        private async Task<List<ResourceCalendarDB>> BuildRowsForResourceAsync(ResourceDB resource, DateTime fromDate, DateTime toDate)
        {
            // The trimmed code is used both for the planning query and for the Resource column of
            // the new rows.
            var resourceCode = resource.Code.Trim();

            // Resolve base values from the resource row
            var baseSollkapa = resource.CapacityHoursPerDay.GetValueOrDefault();
            var baseAnzmasch = resource.MachinePersonCount.GetValueOrDefault();

            // Resolve LayerPlan: direct attribute on resource, or inherited from group placeholder row (SIID='J'/'Y')
            string? effectiveLayerPlan = resource.LayerPlan?.Trim();
            // A layer plan is inherited only when the resource has none of its own; the first
            // J/Y-flagged resource of the same group supplies it.
            if (string.IsNullOrEmpty(effectiveLayerPlan) && !string.IsNullOrEmpty(resource.Group))
            {
                var groupCode = resource.Group.Trim();
                var placeholder = await beasContext.Resources
                    .AsNoTracking()
                    .FirstOrDefaultAsync(r => r.Group == groupCode && (r.IsGroupResource == "J" || r.IsGroupResource == "Y"));
                effectiveLayerPlan = placeholder?.LayerPlan?.Trim();
            }

            // Resolve capacity calendar (which of the 6 slots) from layer plan
            int? calendarId = null;
            var layerPositions = new Dictionary<string, ResourceLayerPlanPosDB>();
            // Without a layer plan, calendarId stays null, so ResolveCalendarPercent falls back to
            // the first percentage column.
            if (!string.IsNullOrEmpty(effectiveLayerPlan))
            {
                var plan = await beasContext.ResourceLayerPlans
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.LayerPlan == effectiveLayerPlan);

                calendarId = plan?.CalendarId;

                var positions = await beasContext.ResourceLayerPlanPositions
                    .AsNoTracking()
                    .Where(p => p.LayerPlan == effectiveLayerPlan)
                    .ToListAsync();

                // Positions are keyed by trimmed day pattern, ignoring case. Two positions whose
                // keys match after trimming make ToDictionary throw.
                layerPositions = positions.ToDictionary(p => p.DayPatternId.Trim(), p => p, StringComparer.OrdinalIgnoreCase);
            }

            // Load planning rows that overlap the range
            var planningRows = await beasContext.ResourcePlannings
                .AsNoTracking()
                .Where(p => p.Resource == resourceCode && p.DateFrom <= toDate && p.DateTo >= fromDate)
                .ToListAsync();

            // Load factory calendar rows
            var calendarRows = await beasContext.FactoryCalendars
                .AsNoTracking()
                .Where(c => c.DateId >= fromDate && c.DateId <= toDate)
                .OrderBy(c => c.DateId)
                .ToListAsync();

            // Days missing from the factory calendar get no row at all.
            var rows = new List<ResourceCalendarDB>(calendarRows.Count);

            foreach (var day in calendarRows)
            {
                var dayCapacity = baseSollkapa;
                var dayMachine = baseAnzmasch;
                int dayStart = 0;
                int dayEnd = 0;
                var layerSource = string.Empty;
                // Stays true unless a planning row with CheckCalendar 'N' covers the day.
                bool applyCalendarPct = true;

                // 1. Layer plan lookup (by DayPatternId)
                if (!string.IsNullOrEmpty(effectiveLayerPlan))
                {
                    var day_pattern = day.DayPatternId.Trim();
                    // A day pattern with no position keeps the resource's base values and leaves
                    // the shift at 0 to 0.
                    if (layerPositions.TryGetValue(day_pattern, out var pos))
                    {
                        dayStart = pos.DayStart.GetValueOrDefault();
                        var endMin = pos.DayEnd.GetValueOrDefault();
                        // Start and end are in minutes. For example, start 360 and end 840 give 8
                        // hours; with a capacity percent of 50 this becomes 4 hours. An end at or
                        // before the start falls back to the base capacity.
                        var durationHours = (decimal)(endMin - dayStart) / 60m;
                        if (durationHours <= 0m)
                        {
                            durationHours = dayCapacity;
                        }

                        // Both percentages default to 100 when null, so a missing value leaves the
                        // amount unchanged.
                        dayCapacity = durationHours * (pos.CapacityHoursPerDayPercent.GetValueOrDefault(100) / 100m);
                        dayMachine = dayMachine * (pos.MachinePersonCountPercent.GetValueOrDefault(100) / 100m);
                        dayEnd = endMin;
                        layerSource = effectiveLayerPlan!;
                    }
                }

                // 2. Planning lookup (overrides layer plan)
                var plan_row = planningRows
                    .FirstOrDefault(p => p.DateFrom.Date <= day.DateId.Date && p.DateTo.Date >= day.DateId.Date);

                // The first planning row covering the day wins, and it replaces both the
                // layer-plan values and the shift window.
                if (plan_row != null)
                {
                    dayCapacity = plan_row.CapacityHoursPerDay.GetValueOrDefault();
                    dayMachine = plan_row.MachinePersonCount.GetValueOrDefault();

                    // An asterisk in LayerPlan marks a day whose values came from a planning row.
                    layerSource = "*";

                    // A null or blank CheckCalendar is treated as 'N', so the calendar percentage
                    // is applied only when the flag holds some other value.
                    if (string.Equals(plan_row.CheckCalendar?.Trim() ?? "N", "N", StringComparison.OrdinalIgnoreCase))
                    {
                        applyCalendarPct = false;
                    }

                    dayStart = plan_row.DayStartMinutes.GetValueOrDefault();
                    dayEnd = plan_row.DayEndMinutes.GetValueOrDefault();
                }

                // 3. Calendar percentage applies to capacity (if planning requires it)
                var appliedCapacity = dayCapacity;
                // Stays 100 when the percentage is skipped, and this is what is stored as
                // CalendarPercent.
                var appliedPct = 100;
                if (applyCalendarPct)
                {
                    // For example, a capacity of 8 with a percentage of 75 becomes 6 hours.
                    appliedPct = ResolveCalendarPercent(day, calendarId);
                    dayCapacity = dayCapacity * appliedPct / 100m;
                    appliedCapacity = appliedCapacity * appliedPct / 100m;
                }

                // 4. Derive resource available time as a window clamp
                //    against the shift [DayStart, DayEnd].
                //    DayEnd = 0 means the shift runs until 24:00.
                var windowStartMin = (decimal)dayStart / 60m;
                // The window is in hours. A start of 360 with an end of 0 gives 6 to 24, an
                // 18-hour window.
                var windowEndMin = dayEnd == 0 ? 24m : (decimal)dayEnd / 60m;
                if (windowEndMin < windowStartMin)
                {
                    windowEndMin = windowStartMin; // degenerate shift (zero length)
                }

                // For example, a shift of 360 to 600 gives a 4-hour window, so a capacity of 6 is
                // cut to 4.
                var windowLength = windowEndMin - windowStartMin;

                // Clamp CapacityHoursPerDay to the effective shift duration.
                if (windowLength < dayCapacity)
                {
                    dayCapacity = windowLength;
                    appliedCapacity = windowLength;
                }

                // InterruptionTime starts at 0 here and is only filled in later by RecomputeAsync.
                // ResourceTime keeps the available hours that RecomputeAsync uses again.
                rows.Add(new ResourceCalendarDB
                {
                    ResourceType = string.Empty,
                    Resource = resourceCode,
                    DateId = day.DateId,
                    DayStart = dayStart,
                    DayEnd = dayEnd,
                    CapacityHoursPerDay = dayCapacity,
                    MachinePersonCount = dayMachine,
                    Group = resource.Group?.Trim(),
                    CalendarWeekId = (int?)day.CalendarWeekId,
                    InterruptionTime = 0m,
                    LayerPlan = layerSource,
                    CalendarPercent = appliedPct,
                    ResourceTime = appliedCapacity,
                });
            }

            return rows;
        }

        //******************************************************************
        // Group aggregation: X per day = SUM(capacity*machine)/SUM(machine) over the
        // non-placeholder members of this group; also replaces the placeholder rows
        // and the group 'G' row.
        //******************************************************************
        public async Task AggregateGroupAsync(string groupCode, DateTime fromDate, DateTime toDate)
        {
            // These are the group's J/Y-flagged resources with planning on (null counts as on).
            // Each of them receives copies of the aggregate values.
            var groupMembers = await beasContext.Resources
                .AsNoTracking()
                .Where(r => r.Group == groupCode
                    && (r.IsGroupResource == "J" || r.IsGroupResource == "Y")
                    && (r.CapacityPlanning ?? 1) == 1)
                .ToListAsync();

            // Codes are trimmed to match the way rows are written, and compared ignoring case in
            // memory.
            var placeholderCodes = groupMembers.Select(p => p.Code.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Drop existing placeholder rows and the group aggregate row in range
            var existingRows = await beasContext.ResourceCalendars
                .Where(c => c.DateId >= fromDate && c.DateId <= toDate
                    && ((c.ResourceType == "" && placeholderCodes.Contains(c.Resource!))
                        || (c.ResourceType == "G" && c.Resource == groupCode)))
                .ToListAsync();

            // Deleting and saving before the early returns means a group with no members or no
            // data ends up with no placeholder or 'G' rows in the range.
            if (existingRows.Count > 0)
            {
                beasContext.ResourceCalendars.RemoveRange(existingRows);
                await beasContext.SaveChangesAsync();
            }

            // With no flagged resources, no 'G' row is written either.
            if (groupMembers.Count == 0)
            {
                return;
            }

            // Aggregate per day.
            var groupAggregates = await beasContext.ResourceCalendars
                .AsNoTracking()
                .Where(c => c.ResourceType != "G"
                    && c.Group == groupCode
                    && c.DateId >= fromDate && c.DateId <= toDate
                    && !placeholderCodes.Contains(c.Resource!))
                .GroupBy(c => c.DateId)
                .Select(g => new GroupAggregate
                {
                    DateId = g.Key,
                    SumWeighted = g.Sum(x => (x.CapacityHoursPerDay ?? 0m) * (x.MachinePersonCount ?? 0m)),
                    SumAnzmasch = g.Sum(x => x.MachinePersonCount ?? 0m),
                    FirstKW = g.Min(x => x.CalendarWeekId),
                })
                .ToListAsync();

            // No member rows in the range means nothing is written after the deletion.
            if (groupAggregates.Count == 0)
            {
                return;
            }

            // Each day gets one row for every flagged resource plus one 'G' row.
            var newRows = new List<ResourceCalendarDB>(groupAggregates.Count * (groupMembers.Count + 1));

            foreach (var ga in groupAggregates)
            {
                // This is the machine-weighted mean capacity. For example, members with 8 h on 2
                // machines and 4 h on 1 machine give (16 + 4) / 3 ≈ 6.67 h, with SumAnzmasch 3. A
                // total of zero gives 0.
                var x = ga.SumAnzmasch > 0 ? ga.SumWeighted / ga.SumAnzmasch : 0m;

                // Per-member placeholder rows: ResourceType = '' (NOT 'G').
                foreach (var member in groupMembers)
                {
                    // Group is left null on these rows, so the Group filter in the aggregate query
                    // leaves them out when the group is aggregated again.
                    newRows.Add(new ResourceCalendarDB
                    {
                        ResourceType = string.Empty,
                        Resource = member.Code.Trim(),
                        DateId = ga.DateId,
                        CapacityHoursPerDay = x,
                        MachinePersonCount = ga.SumAnzmasch,
                        Group = null,
                        CalendarWeekId = ga.FirstKW,
                        InterruptionTime = 0m,
                        LayerPlan = string.Empty,
                        ResourceTime = x,
                    });
                }

                // Group aggregate row: ResourceType = 'G', Resource = groupCode.
                newRows.Add(new ResourceCalendarDB
                {
                    ResourceType = "G",
                    Resource = groupCode,
                    DateId = ga.DateId,
                    CapacityHoursPerDay = x,
                    MachinePersonCount = ga.SumAnzmasch,
                    Group = null,
                    CalendarWeekId = ga.FirstKW,
                    InterruptionTime = 0m,
                    LayerPlan = string.Empty,
                    ResourceTime = x,
                });
            }

            // Additions are saved here on their own, separate from the earlier deletion.
            beasContext.ResourceCalendars.AddRange(newRows);
            await beasContext.SaveChangesAsync();
        }

        private static int ResolveCalendarPercent(FactoryCalendarDB day, int? calendarId)
        {
            // Slots 1 to 6 choose a percentage column. A null id or any other value uses the first
            // column.
            int? pct = calendarId switch
            {
                1 => day.CapacityPercent,
                2 => day.CapacityPercent2,
                3 => day.CapacityPercent3,
                4 => day.CapacityPercent4,
                5 => day.CapacityPercent5,
                6 => day.CapacityPercent6,
                _ => day.CapacityPercent,
            };

            // A null percentage counts as full capacity.
            return pct ?? 100;
        }

        /// <summary>
        /// Gives the shift in minutes for the overlap calculation in RecomputeAsync.
        /// </summary>
        private static (int DayStart, int DayEnd) ResolveShiftWindow(ResourceCalendarDB row)
        {
            var dayStart = row.DayStart.GetValueOrDefault();
            var dayEnd = row.DayEnd.GetValueOrDefault();

            // A negative value is treated the same as zero.
            if (dayStart <= 0 && dayEnd <= 0)
            {
                // With no shift stored, the window covers the whole day, 0 to 1440, matching the
                // window used when the row was built.
                dayStart = 0;
                dayEnd = 24 * 60;
            }
            else if (dayEnd <= 0)
            {
                // A start with no end runs until 24:00, e.g. start 360 gives end 1440.
                dayEnd = 24 * 60;
            }

            return (dayStart, dayEnd);
        }

        /// <summary>
        /// Holds one row of the per-day group query before it is turned into entities.
        /// </summary>
        private sealed class GroupAggregate
        {
            public DateTime DateId { get; set; }
            public decimal SumWeighted { get; set; }
            public decimal SumAnzmasch { get; set; }
            public int? FirstKW { get; set; }
        }

        //******************************************************************
        // Resets the saved calendar rows of this resource, then subtracts the
        // open, non-tool downtimes from their shift windows.
        //******************************************************************
        public async Task RecomputeAsync(string resourceCode, string currentUser)
        {
            // These rows are tracked, so changes made to them below are written by the two saves.
            var existing = await beasContext.ResourceCalendars
                .Where(c => c.ResourceType == "" && c.Resource == resourceCode)
                .ToListAsync();

            // A resource with no saved rows is left untouched, and downtimes are not read.
            if (existing.Count == 0)
            {
                return;
            }

            // Carry forward ResourceTime if set; otherwise base it on the capacity.
            foreach (var row in existing)
            {
                // When ResourceTime is null but an interruption is already recorded, it stays
                // null, and the line below then keeps the current capacity.
                if (!row.ResourceTime.HasValue && (row.InterruptionTime ?? 0m) == 0m)
                {
                    row.ResourceTime = row.CapacityHoursPerDay;
                }

                // Snap capacity to available time before rebuilding.
                row.CapacityHoursPerDay = row.ResourceTime ?? row.CapacityHoursPerDay;
                row.InterruptionTime = 0m;
            }

            // The reset is saved before any downtime is applied, so it remains in place even when
            // no downtimes match.
            await beasContext.SaveChangesAsync();

            // Load the downtimes that block this resource.
            var refreshed = await beasContext.ResourceDowntimes
                .AsNoTracking()
                .Where(d => d.ResourceCode == resourceCode
                    && (d.StatusId ?? 0) < 2
                    && (d.ResourceType == null || d.ResourceType.ToLower() != "tool")
                    && d.DateFrom != null
                    && d.DateTo != null
                    && d.DateTo.Value.Year != IndefiniteSentinel.Year)
                .OrderBy(d => d.DateFrom)
                .ToListAsync();

            // These are the same tracked instances, so changes through the dictionary reach the
            // save at the end.
            var calendarRows = existing;

            // This returns with the reset rows already saved.
            if (refreshed.Count == 0)
            {
                return;
            }

            // Assumes at most one row per date; two rows on the same date would make ToDictionary
            // throw.
            var day = calendarRows.ToDictionary(r => r.DateId.Date);
            // Holds the latest downtime end handled so far, so overlapping downtimes are not
            // subtracted twice.
            var lastProcessed = new DateTime(1900, 1, 1);

            foreach (var machineShutDown in refreshed)
            {
                var blockFrom = machineShutDown.DateFrom!.Value;
                var blockTo = machineShutDown.DateTo!.Value;

                // Downtimes are ordered by start, so moving the start up to the last end removes
                // the part that was already counted.
                if (blockFrom < lastProcessed)
                {
                    blockFrom = lastProcessed;
                }

                // A downtime lying wholly inside earlier ones is skipped but can still push the
                // end marker forward.
                if (blockFrom >= blockTo)
                {
                    lastProcessed = blockTo > lastProcessed ? blockTo : lastProcessed;
                    continue;
                }

                // Each calendar day the downtime touches is visited, and days without a row are
                // skipped.
                var dayCursor = blockFrom.Date;
                var endDay = blockTo.Date;

                while (dayCursor <= endDay)
                {
                    if (!day.TryGetValue(dayCursor, out var row))
                    {
                        dayCursor = dayCursor.AddDays(1);
                        continue;
                    }

                    var (winStart, winEnd) = ResolveShiftWindow(row);
                    // Inner days use the full 0 to 1440 range. For example, a downtime from 10:00
                    // to 02:00 the next day gives 600 to 1440 on the first day and 0 to 120 on the
                    // second.
                    var leading = dayCursor == blockFrom.Date ? (int)blockFrom.TimeOfDay.TotalMinutes : 0;
                    var trailing = dayCursor == blockTo.Date ? (int)blockTo.TimeOfDay.TotalMinutes : 1440;
                    var slotDuration = trailing - leading;
                    // Only the part inside the shift reduces capacity. With a 360 to 1320 shift,
                    // the first day above loses 720 minutes (12 h) and the second day loses
                    // nothing.
                    var overlap = Math.Max(0, Math.Min(winEnd, trailing) - Math.Max(winStart, leading));

                    // The full slot is added here, including any part outside the shift, so it can
                    // be larger than the overlap.
                    row.InterruptionTime = (row.InterruptionTime ?? 0m) + slotDuration;
                    var newCap = (row.CapacityHoursPerDay ?? 0m) - overlap / 60m;
                    // Capacity never drops below zero, even when downtimes cover more than the
                    // remaining hours.
                    row.CapacityHoursPerDay = newCap < 0m ? 0m : newCap;

                    dayCursor = dayCursor.AddDays(1);
                }

                // Max keeps the marker from moving backwards when a short downtime ends before an
                // earlier, longer one.
                lastProcessed = blockTo > lastProcessed ? blockTo : lastProcessed;
            }

            // All capacity and interruption changes are written in this one save.
            await beasContext.SaveChangesAsync();
        }
    }
}
