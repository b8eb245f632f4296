/*
 * Builds a per-resource operational snapshot: who is logged on a resource and since when, how many
 * hours are reserved on it, and whether those reservations exceed 90% of its calendar capacity
 * over the scheduling window. Time receipts, personnel, allocations and calendars are read in
 * separate no-tracking queries, and the results are then joined in memory by the resource code
 * passed through TrimSqlServerStringFromDatabase. A resource appears only if it has a time receipt
 * or a reservation; calendar capacity alone adds none.
 */
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Resources
{
    public partial class ResourcesService : IResourcesRepository
    {
        public async Task<List<ResourceOperationalDto>> GetOperationalAsync()
        {
            // The window runs from today to today plus the period, with both ends inclusive in the
            // filters below, so a 14-day period covers 15 calendar dates.
            int daysToConsider = await GetSchedulingPeriodDaysAsync();
            DateTime windowStart = DateTime.Today;
            DateTime windowEnd = windowStart.AddDays(daysToConsider);

            // There is no date filter here. The operator is the lowest PersId in the group, which
            // need not come from the earliest receipt.
            var resourceSummaries = await beasContext.WorkOrderTimeReceipts
                .AsNoTracking()
                .Where(t => t.ResourceId != null)
                .GroupBy(t => t.ResourceId)
                .Select(g => new
                {
                    Resource = g.Key,
                    LoggedInSince = g.Min(t => t.StartDate),
                    OperatorId = g.Min(t => t.PersId)
                })
                .ToListAsync();

            List<string?> operatorIds = resourceSummaries
                .Where(s => s.OperatorId != null)
                .Select(s => s.OperatorId)
                .Distinct()
                .ToList();

            var operators = await beasContext.Personnel
                .AsNoTracking()
                .Where(p => operatorIds.Contains(p.PersId))
                .Select(p => new
                {
                    p.PersId,
                    p.Name1,
                    p.Name2
                })
                .ToListAsync();

            // Grouping on the trimmed id collapses ids that differ only by padding, and the first
            // row wins, so ToDictionary cannot throw on a duplicate key.
            var personById = operators
                .GroupBy(p => p.PersId.Trim())
                .ToDictionary(
                    g => g.Key,
                    g => (
                            Name1: g.First().Name1,
                            Name2: g.First().Name2)
                        );

            // Only the window end bounds these rows, so allocations that started before today
            // still count. A null TimeMinutes counts as zero.
            var rawReservationMinutesByResource = await beasContext.ResourceAllocations
                .AsNoTracking()
                .Where(re =>
                    re.Type == ""
                    && re.Resource != null
                    && re.StartDate != default(DateTime?)
                    && re.StartDate <= windowEnd
                )
                .GroupBy(re => re.Resource)
                .Select(g => new
                {
                    Resource = g.Key,
                    Minutes = g.Sum(re => re.TimeMinutes ?? 0)
                })
                .ToListAsync();

            // Regrouping after trimming merges database groups whose codes differ only in padding.
            // For example, 150 and 30 minutes give 3.0 hours.
            Dictionary<string, decimal> rawReservationHoursByResource =
                rawReservationMinutesByResource
                    .GroupBy(x => ResourcesService.TrimSqlServerStringFromDatabase(x.Resource))
                    .ToDictionary(
                        g => g.Key,
                        g => g.Sum(x => x.Minutes) / 60m
                    );

            // Daily capacity is hours times the machine/person count, with nulls as zero. For
            // example, 8 hours times 2 over 5 dates gives 80.
            var rawOperationalHoursByResource = await beasContext.ResourceCalendars
                .AsNoTracking()
                .Where(rc =>
                    rc.DateId >= windowStart
                    && rc.DateId <= windowEnd
                )
                .GroupBy(rc => rc.Resource)
                .Select(g => new
                {
                    Resource = g.Key,
                    Hours = g.Sum(rc =>
                        (rc.CapacityHoursPerDay ?? 0m) * (rc.MachinePersonCount ?? 0m)
                    )
                })
                .ToListAsync();

            var   operationalHoursByResource =
                rawOperationalHoursByResource
                    .GroupBy(x => ResourcesService.TrimSqlServerStringFromDatabase(x.Resource))
                    .ToDictionary(g => g.Key, g => g.Sum(x => x.Hours));

            // The name is the trimmed Name1 joined directly to Name2 with no separator. It is null
            // when the resource has no operator or the id is not found in personById.
            var rawResourceAssignments = resourceSummaries
                .GroupBy(s => ResourcesService.TrimSqlServerStringFromDatabase(s.Resource))
                .ToDictionary(
                    s => s.Key,
                    s => (
                            s.Min(e => e.LoggedInSince),
                            s.Min(e => e.OperatorId) is var id
                                ? (id is null || !personById.TryGetValue(id.Trim(), out var person)
                                    ? null
                                    : ResourcesService.TrimSqlServerStringFromDatabase(
                                        person.Name1) + person.Name2)
                                : null
                            )
            );

            var relevantResources = new HashSet<string>(rawResourceAssignments.Keys);
            relevantResources.UnionWith(rawReservationHoursByResource.Keys);

            var resources = new List<ResourceOperationalDto>(relevantResources.Count);

            foreach (string resource in relevantResources)
            {
                // A missing resource yields the default tuple, giving a null name and a null login
                // time.
                _ = rawResourceAssignments.TryGetValue(resource, out var res);
                // This flag keeps a resource with no reservation rows (null) apart from one whose
                // reservations total zero.
                bool hasReservationHours = rawReservationHoursByResource.TryGetValue(resource, out decimal reservationHours);
                _ = operationalHoursByResource.TryGetValue(resource, out decimal operationalHours);

                // With 80 capacity hours, 72 reserved gives 0.9, which is not overloaded, while 73
                // is. Zero capacity is never overloaded, and the check also avoids dividing by
                // zero.
                resources.Add(new ResourceOperationalDto
                {
                    Code = resource,
                    RegisteredBy = res.Item2,
                    LoggedInSince = res.Item1,
                    Reservation = !hasReservationHours ? null : reservationHours,
                    IsOverloaded = operationalHours > 0
                        && reservationHours / operationalHours > 0.9m
                });
            }

            // The order follows HashSet enumeration, since no sorting is applied.
            return resources;
        }
    }
}
