/*
 * Builds three read-only views of resources from the shared beasContext: per-order usage of one
 * resource, an operational status list for all resources, and planned capacity totals over a
 * scheduling window. Each method loads rows with EF Core queries and then joins, deduplicates and
 * sums them in memory with dictionaries and LINQ. Usage depends on the helpers
 * GetActualOrderSummaries and GetAllocationSummaries, and scheduling depends on
 * GetSchedulingPeriodDaysAsync.
 */
using BeasBusiness.Models;
using BeasBusiness.Models.Resource;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources;

public partial class ResourcesService : IResourcesRepository
{
    /// <summary>
    /// Returns one entry per allocation of the resource, newest start first. The result is empty
    /// when the resource is missing, has no start date, has neither a termination nor an end date,
    /// or has no planned orders on it.
    /// </summary>
    public async Task<List<ResourceUsageEntryDto>> GetResourceUsageAsync(string code)
    {
        var boundaries = await beasContext.Resources
            .AsNoTracking()
            .Where(r => r.Code == code)
            .Select(r => new
            {
                r.StartDate,
                r.EndDate,
                r.TerminationDate
            })
            .FirstOrDefaultAsync();

        if (boundaries is null)
            return [];

        if (!boundaries.StartDate.HasValue)
            return [];

        var resourceStart = boundaries.StartDate.Value;
        // A termination date takes precedence over the end date, so the calendar window closes at
        // termination whenever one is set.
        var resourceEnd = boundaries.TerminationDate ?? boundaries.EndDate;
        if (!resourceEnd.HasValue)
            return [];

        var calendarRows = await beasContext.ResourceCalendars
            .AsNoTracking()
            .Where(rc =>
                rc.Resource == code &&
                rc.DateId >= resourceStart &&
                rc.DateId <= resourceEnd)
            .Select(rc => new
            {
                rc.DateId,
                rc.CapacityHoursPerDay,
                rc.MachinePersonCount,
                rc.Comment
            })
            .OrderBy(rc => rc.DateId)
            .ToListAsync();

        // Keys are calendar days with the time removed. When several rows share a day, the first
        // in DateId order wins, so ToDictionary never meets a duplicate key.
        var calendarByDate = calendarRows
            .GroupBy(rc => rc.DateId.Date)
            .ToDictionary(g => g.Key, g => g.First());

        var orderCodes = await beasContext.PlannedOrderOperationWeeklySchedules
            .AsNoTracking()
            .Where(pow => pow.ResourceCode == code)
            .Select(pow => pow.IdPlannedOrder)
            .Distinct()
            .ToListAsync();

        if (orderCodes.Count == 0)
            return [];

        var actualRows = await GetActualOrderSummaries(orderCodes);
        // Keeps the first summary per order code for the same reason, so a duplicated code cannot
        // throw.
        var actualByOrderCode = actualRows
            .GroupBy(x => x.Code)
            .ToDictionary(g => g.Key, g => g.First());
        var allocations = await GetAllocationSummaries(code, orderCodes);

        // Allocations without a code, a start, an end or a matching actual order are dropped
        // rather than reported with partial data.
        var rows = allocations
            .Where(x =>
                !string.IsNullOrWhiteSpace(x.Code) &&
                x.StartDate.HasValue &&
                x.EndDate.HasValue &&
                actualByOrderCode.ContainsKey(x.Code!))
            .Select(allocation =>
            {
                var orderCode = allocation.Code!;
                var orderSummary = actualByOrderCode[orderCode];
                var allocationStart = DateOnly.FromDateTime(allocation.StartDate!.Value);
                var allocationEnd = DateOnly.FromDateTime(allocation.EndDate!.Value);
                decimal allocatedHours = 0;
                string? calendarComment = null;

                // Walks every day from start to end inclusive, adding capacity hours times person
                // count for each day that has a calendar row. For example, Mon 8h×2, no row on Tue
                // and Wed 8h×1 give 16+0+8 = 24 hours. Days outside the resource window have no
                // entry and add nothing. An end before the start leaves the total at 0.
                for (var day = allocationStart; day <= allocationEnd; day = day.AddDays(1))
                {
                    // The key is midnight of the day, which matches the DateId.Date keys built
                    // above.
                    if (!calendarByDate.TryGetValue(day.ToDateTime(TimeOnly.MinValue), out var calendar))
                        continue;

                    allocatedHours +=
                        (calendar.CapacityHoursPerDay ?? 0) *
                        (calendar.MachinePersonCount ?? 0);
                    // Keeps only the first non-null calendar comment in date order.
                    calendarComment ??= calendar.Comment;
                }

                // The allocation's own remark takes precedence over the calendar comment in Notes.
                return new ResourceUsageEntryDto
                {
                    Code = orderCode,
                    Date = DateOnly.FromDateTime(allocation.StartDate!.Value),
                    AllocatedHours = allocatedHours,
                    TotalHours = orderSummary.TotalHours,
                    ExpectedEndDate = DateOnly.FromDateTime(allocation.EndDate!.Value),
                    Status = orderSummary.Status,
                    Notes = allocation.Remark ?? calendarComment
                };
            })
            .OrderByDescending(x => x.Date)
            .ToList();

        return rows;
    }

    /// <summary>
    /// Resources with no ResourceOperationality row are reported IDLE with Exclude false. Managed
    /// resources get BUSY or IDLE from the planned order ids. That status is then replaced by the
    /// actual order behind their latest schedule, when one exists.
    /// </summary>
    public async Task<List<ResourceOperationalDto>> GetResourceOperationalAsync()
    {
        // The calendar window runs from one month back to seven days ahead. CalendarAvailable and
        // CalendarRemark take the latest row in it, which can be a future day.
        var someMonthsAgo = DateTime.Today.AddMonths(-1);
        var in7Days = DateTime.Today.AddDays(7);

        var resources = await beasContext.Resources.ToListAsync();
        var calendars = await beasContext.ResourceCalendars.Where(rc => rc.DateId >= someMonthsAgo && rc.DateId <= in7Days).ToListAsync();
        var actualOrders = await beasContext.ActualOrders.AsNoTracking().Select(ao => new { ao.Code, ao.Status, ao.EndDate }).ToListAsync();

        var orderCodes = await beasContext.PlannedOrderOperationWeeklySchedules
            .Select(p => p.IdPlannedOrder)
            .Distinct()
            .ToListAsync();

        var managedResources = await beasContext.ResourceOperationality
            .Select(x => x.ResourceCode)
            .ToListAsync();

        var excludedCodes = await beasContext.ResourceOperationality
            .Where(x => x.Exclude)
            .Select(x => x.ResourceCode)
            .ToListAsync();

        var idleMachines = resources
            .Where(r => !managedResources.Contains(r.Code))
            .Select(r => new ResourceOperationalDto
            {
                Code = r.Code,
                Name = r.Name,
                CurrentOrder = null,
                Status = "IDLE",
                ExpectedEndDate = null,
                CalendarAvailable = calendars
                    .Where(c => c.Resource == r.Code)
                    .OrderByDescending(c => c.DateId)
                    .Select(c => (int?)c.CapacityHoursPerDay)
                    .FirstOrDefault(),
                CalendarRemark = calendars
                    .Where(c => c.Resource == r.Code)
                    .OrderByDescending(c => c.DateId)
                    .Select(c => c.Comment)
                    .FirstOrDefault(),
                Exclude = false
            })
            .ToList();

        // Inner join: ResourceOperationality rows whose code has no Resources row produce no
        // entry.
        var manageMachines = await beasContext.ResourceOperationality
            .Join(beasContext.Resources,
                ro => ro.ResourceCode,
                r => r.Code,
                (ro, r) => new ResourceOperationalDto
                {
                    Code = r.Code,
                    Name = r.Name,
                    CurrentOrder = null,

                    Status = orderCodes.Contains(r.Code) ? "BUSY" : "IDLE",

                    ExpectedEndDate = null,

                    CalendarAvailable = calendars
                        .Where(c => c.Resource == r.Code)
                        .OrderByDescending(c => c.DateId)
                        .Select(c => (int?)c.CapacityHoursPerDay)
                        .FirstOrDefault(),

                    CalendarRemark = calendars
                        .Where(c => c.Resource == r.Code)
                        .OrderByDescending(c => c.DateId)
                        .Select(c => c.Comment)
                        .FirstOrDefault(),

                    Exclude = ro.Exclude
                })
            .ToListAsync();

        foreach (var machine in manageMachines)
        {
            // Issues one query per managed machine to fetch its schedule with the latest
            // StartDate. Machines with no schedule, or whose order has no actual order, keep the
            // status projected above.
            var schedule = await beasContext.PlannedOrderOperationWeeklySchedules.OrderByDescending(p => p.StartDate).FirstOrDefaultAsync(p => p.ResourceCode == machine.Code);
            if (schedule is null) continue;

            var actualOrder = actualOrders.FirstOrDefault(ao => ao.Code == schedule.IdPlannedOrder);
            if (actualOrder is null) continue;

            machine.CurrentOrder = schedule.IdPlannedOrder;
            machine.Status = actualOrder.Status;
            machine.ExpectedEndDate = actualOrder.EndDate;
            machine.PlannedEndDate = schedule.StartDate;
        }

        // Managed entries come first, so when a code appears in both lists the managed version is
        // kept. Any repeated codes from the join also collapse to their first entry.
        var all = manageMachines
            .Concat(idleMachines)
            .GroupBy(x => x.Code)
            .Select(g => g.First())
            .ToList();

        return all;
    }

    /// <summary>
    /// Sums capacity hours times person count per resource over calendar days from today to today
    /// plus the configured period, both ends included.
    /// </summary>
    public async Task<List<ResourceSchedulingDto>> GetResourcesSchedulingAsync()
    {
        var schedulingPeriodDays = await GetSchedulingPeriodDaysAsync();
        var windowStart = DateTime.Today;
        var windowEnd = windowStart.AddDays(schedulingPeriodDays);

        // The first grouping uses the raw resource value in the database query.
        var grouped = await beasContext.ResourceCalendars
            .AsNoTracking()
            .Where(rc => rc.DateId >= windowStart && rc.DateId <= windowEnd)
            .GroupBy(rc => rc.Resource)
            .Select(g => new
            {
                Resource = g.Key,
                Hours = g.Sum(rc =>
                    (rc.CapacityHoursPerDay ?? 0) *
                    (rc.MachinePersonCount ?? 0))
            })
            .ToListAsync();

        // Regroups in memory on the trimmed, upper-cased code. For example, "m1 " with 10 hours
        // and "M1" with 6 hours merge into M1 with 16. The normalised key becomes the reported
        // Code.
        return grouped
            .Select(x => (x.Resource, x.Hours))
            .ToList()
            .GroupBy(x => x.Resource.Trim().ToUpperInvariant())
            .Select(g => new ResourceSchedulingDto
            {
                Code = g.Key,
                PlannedCapacityHours = g.Sum(x => x.Hours)
            })
            .ToList();
    }
}
