/*
 * Builds one page of resource rows for a dashboard grid, applying the grid's filter and sort and
 * falling back to ordering by resource code. The database query also derives a one-letter status
 * for each resource. For the resources on that page, it then totals allocated minutes and calendar
 * capacity hours for a window that starts today. Each row is mapped to a ResourceDto using today
 * and the period length, and PopulateResourceWorkOrders is awaited on the list before it is
 * returned.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Others.Shared;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        public async Task<List<ResourceDto>> PopulateDashboardGrid(CancellationToken cancellationToken, GridQuery gridQuery, int periodDays)
        {
            #region Queries
            // The same map is passed to both filter and sort, so both resolve grid field names the
            // same way.
            var map = BuildResourcesGridMap();

            var query = BuildFilter(BuildResourcesBaseQuery(), gridQuery.Filter, map);
            query = BuildSort(query, gridQuery.Sort, map);

            // With no sort given, ordering by code keeps Skip/Take pages stable between requests.
            if (gridQuery.Sort == null || gridQuery.Sort.Count == 0)
                query = query.OrderBy(r => r.Code);

            // Page is 1-based, so page 3 with MaxToShow 20 skips 40 rows.
            var skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;
            // The time is captured once, so every row's interruption check uses the same instant.
            var statusNow = DateTime.Now;

            var pageData = query
                .Skip(skip)
                .Take(gridQuery.MaxToShow)
                .Select(r => new ValueTuple<string, string, string>(
                    r.Code,
                    r.Description,
                    beasContext.Interruptions.Any(i =>
                        i.AplatzId == r.Code &&
                        i.StatusId == 0 &&
                        (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= statusNow &&
                        (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= statusNow
                    ) ? "I" : (beasContext.WorkOrderTimeReceipts.Any(t => t.ResourceId == r.Code) ? "P" : "W")
                ));

            var rows = await pageData.ToListAsync(cancellationToken);
            // An empty page returns early and skips both aggregate queries.
            if (rows.Count == 0) return [];

            var resourceCodes = rows.Select(p => p.Item1).ToList();
            #endregion

            var today = DateTime.Today;
            // With periodDays 7, the calendar range runs from today through today+7 inclusive,
            // which is eight dates.
            var windowEnd = today.AddDays(periodDays);
            var windowStart = today;

            #region QUERY ROOTS
            // Allocations have only an upper bound, so every allocation starting on or before
            // windowEnd counts.
            var actualRaw = await beasContext.ResourceAllocations
                .AsNoTracking()
                .Where(re =>
                    re.Type == "" &&
                    re.Resource != null!
                    && resourceCodes.Contains(re.Resource)
                    && re.StartDate != null
                    && re.StartDate <= windowEnd
                )
                .GroupBy(re => re.Resource)
                .Select(g => new { Resource = g.Key, Minutes = g.Sum(re => re.TimeMinutes ?? 0) })
                .ToListAsync(cancellationToken);

            // Codes that normalize to the same key are merged, and minutes become hours: 90 + 30
            // minutes gives 2.0.
            var actualByResource = actualRaw
                .Select(x => (x.Resource, x.Minutes))
                .ToList()
                .GroupBy(x => NormalizeResourceCode(x.Resource))
                .ToDictionary(g => g.Key, g => (decimal)g.Sum(x => x.Minutes) / 60m);

            // Each calendar day contributes capacity per day times count, with null read as 0: 8 ×
            // 2 gives 16 hours.
            var plannedRaw = await beasContext.ResourceCalendars
                .AsNoTracking()
                .Where(rc =>
                    resourceCodes.Contains(rc.Resource) &&
                    rc.DateId >= windowStart && rc.DateId <= windowEnd
                )
                .GroupBy(rc => rc.Resource)
                .Select(g => new {
                    Resource = g.Key,
                    Hours = g.Sum(rc => (rc.CapacityHoursPerDay ?? 0m) *
                                        (rc.MachinePersonCount ?? 0m))
                })
                .ToListAsync(cancellationToken);

            var plannedByResource = plannedRaw
                .Select(x => (x.Resource, x.Hours))
                .ToList()
                .GroupBy(x => NormalizeResourceCode(x.Resource))
                .ToDictionary(g => g.Key, g => g.Sum(x => x.Hours));
            #endregion

            var resources = rows.Select(ResourceDto.AutoMapperProjection(today, periodDays)).ToList();

            // This call gets the same list instance that is returned.
            await PopulateResourceWorkOrders(cancellationToken, resources, periodDays);

            return resources;
        }
    }
}
