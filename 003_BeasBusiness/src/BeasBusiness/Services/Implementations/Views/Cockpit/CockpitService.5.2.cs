/*
 * Builds one page of the resource cockpit grid: a single database query filters, sorts and pages
 * resources and derives each one's status letter, then two grouped queries total booked and
 * planned hours for just those codes over a horizon of periodDays from today. Both totals are
 * keyed through NormalizeResourceKey so lookups match across the two sources. The finished rows go
 * to PopulateResourceWorkOrders before being returned.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        /// <summary>
        /// Returns at most gridQuery.MaxToShow resources for page gridQuery.Page, counted from 1;
        /// status, booked hours and planned hours are computed only for the resources on that page,
        /// and the hours are returned as Capacity "booked/planned".
        /// </summary>
        public async Task<List<ResourceDto>> GetResources(
            CancellationToken cancellationToken,
            GridQueryDTO gridQuery,
            int periodDays
        )
        {
            // One map drives both filtering and sorting, so a grid field name resolves to the same
            // column expression in each.
            Formatters.ExpressionFilterMap<BeasBusiness.Models.Resource.ResourceDB> resourcesMap =
                BuildResourcesGridMap();
            IQueryable<BeasBusiness.Models.Resource.ResourceDB> filtered = Formatters.BuildFilter(
                BuildResourcesBaseQuery(),
                gridQuery.Filter,
                resourcesMap
            );
            IQueryable<BeasBusiness.Models.Resource.ResourceDB> sorted = Formatters.BuildSort(
                filtered,
                gridQuery.Sort,
                resourcesMap
            );
            // Without a requested sort, ordering by Code gives Skip/Take a stable order, so pages
            // neither overlap nor drop rows.
            if (gridQuery.Sort == null || gridQuery.Sort.Count == 0)
            {
                sorted = sorted.OrderBy(r => r.Code);
            }

            // Example: Page 3 with MaxToShow 20 skips 40 rows and returns rows 41 to 60.
            int skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;
            // Captured once so every row in the query is compared against the same instant.
            DateTime statusNow = DateTime.Now;
            // The interruption check wins. An interruption with StatusId 0 whose range covers
            // statusNow gives "I", with null bounds replaced by the InterruptionSentinel values.
            // Otherwise any time receipt for the resource gives "P", and anything else gives "W".
            var resourceRows = await sorted
                .Skip(skip)
                .Take(gridQuery.MaxToShow)
                .Select(r => new ValueTuple<string, string, string>(
                    r.Code,
                    r.Description,
                    (
                        beasContext.Interruptions.Any(i =>
                            i.AplatzId == r.Code
                            && i.StatusId == 0
                            && (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= statusNow
                            && (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= statusNow
                        )
                      ? "I"
                      : (
                            beasContext.WorkOrderTimeReceipts.Any(t =>
                                t.ResourceId == r.Code
                            )
                              ? "P"
                              : "W"
                        )
                    )
                ))
                .ToListAsync(cancellationToken);

            // An empty page returns before the two aggregate queries and the work-order step run.
            if (resourceRows.Count == 0)
            {
                return [];
            }

            List<string> resourceCodes = resourceRows.Select(p => p.Item1).ToList();
            // horizonEnd is inclusive. For example, periodDays 7 on a Monday covers calendar days
            // Monday through the following Monday.
            DateTime horizonStart = DateTime.Today;
            DateTime horizonEnd = horizonStart.AddDays(periodDays);
            // Booked minutes are summed per resource in the database, counting null TimeMinutes as
            // 0. Only allocations with a start date set and on or before horizonEnd are included.
            var actualGroups = await beasContext
                .ResourceAllocations.AsNoTracking()
                .Where(re =>
                    re.Type == ""
                    && re.Resource != null
                    && resourceCodes.Contains(re.Resource)
                    && re.StartDate != default
                    && re.StartDate <= horizonEnd
                )
                .GroupBy(re => re.Resource)
                .Select(g => new { Resource = g.Key!, Minutes = g.Sum(re => re.TimeMinutes ?? 0) })
                .ToListAsync(cancellationToken);
            var actualMinutesByResource = actualGroups
                .Select(x => new ValueTuple<string, int>(x.Resource, x.Minutes))
                .ToList();

            // Rows are regrouped by normalized key so raw codes sharing a key are summed together,
            // then converted to hours. For example, 150 minutes becomes 2.5.
            Dictionary<string, decimal> actualByResource = actualMinutesByResource
                .GroupBy(x => NormalizeResourceKey(x.Item1))
                .ToDictionary(
                    g => g.Key,
                    g => (decimal)g.Sum(x => x.Item2) / 60m
                );

            // Planned hours per calendar row are capacity hours per day times the machine/person
            // count, with nulls as 0. For example, 8 × 2 gives 16 for that day, and the days in
            // range are summed.
            var plannedGroups = await beasContext
                .ResourceCalendars.AsNoTracking()
                .Where(rc =>
                    resourceCodes.Contains(rc.Resource!)
                    && rc.DateId >= horizonStart
                    && rc.DateId <= horizonEnd
                )
                .GroupBy(rc => rc.Resource!)
                .Select(g => new
                {
                    Resource = g.Key,
                    Hours = g.Sum(rc =>
                        (rc.CapacityHoursPerDay ?? 0m) * (rc.MachinePersonCount ?? 0m)
                    ),
                })
                .ToListAsync(cancellationToken);
            var plannedRawPairs = plannedGroups
                .Select(x => new ValueTuple<string, decimal>(x.Resource, x.Hours))
                .ToList();

            Dictionary<string, decimal> plannedByResource = plannedRawPairs
                .GroupBy(x => NormalizeResourceKey(x.Item1))
                .ToDictionary(g => g.Key, g => g.Sum(x => x.Item2));

            // Resources missing from either dictionary show 0 through GetValueOrDefault, and the
            // page order from resourceRows is kept.
            List<ResourceDto> response = resourceRows
                .Select(p => new ResourceDto
                {
                    Code = p.Item1,
                    Description = p.Item2,
                    Status = p.Item3,
                    Capacity = FormatCapacity(actualByResource.GetValueOrDefault(NormalizeResourceKey(p.Item1)))
                        + "/" + FormatCapacity(plannedByResource.GetValueOrDefault(NormalizeResourceKey(p.Item1))),
                })
                .ToList();
            // The filled list is handed on with the same periodDays before being returned.
            await PopulateResourceWorkOrders(cancellationToken, response, periodDays);

            return response;
        }
    }
}
