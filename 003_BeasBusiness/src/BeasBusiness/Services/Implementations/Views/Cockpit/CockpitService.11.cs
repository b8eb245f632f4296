/*
 * Lists cockpit resources, each with a derived status and a capacity string. GetResources narrows
 * the resource query by optional plant, line and area, and can also filter on a status built as an
 * EF Core expression. It then loads code, name and the booked and stopped flags in one query.
 * Actual hours from time receipts and planned hours from WorkOrderSchedulingHelper, both over the
 * same window, are joined to each resource by its normalized code.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.Interruption;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit;

public partial class CockpitService : ICockpitRepository
{
    public IEnumerable<ResourceDto> GetResources(bool includePlanning,
        int? plant, string? line, int? area, string? status)
    {
        // Each optional filter below composes onto this query, and nothing reaches the database
        // until the ToList after the projection, so all filters go into one SQL statement.
        var resources = beasContext.Resources.AsNoTracking();

        if (plant.HasValue)
            resources = resources.Where(r => r.PlantId == plant.Value);

        if (line is not null)
            resources = resources.Where(r => r.LineCode == line);

        if (area.HasValue)
            resources = resources.Where(r => r.AreaId == area.Value);

        // Captured once so the status filter and the IsStopped projection test interruptions
        // against the same instant.
        var now = dateTimeProvider.Now;

        // The status isn't stored — it's derived from bookings and the
        // interruption window on every read: an active interruption → "I",
        // else work orders booked → "P", else → "W".
        Expression<Func<ResourceDB, bool>>? BuildStatusFilter(
            string value, string field, string strategy, bool exclude)
        {
            // These cases are expression trees, so EF Core translates the Count subqueries into
            // SQL. An interruption counts as active when StatusId is 0 and now lies inclusively
            // between DateFrom and DateTo, with a missing bound replaced by its open-ended
            // sentinel.
            Expression<Func<ResourceDB, bool>>? filter = value switch
            {
                "P" => r =>
                    beasContext.WorkOrderTimeReceipts.Count(t => t.ResourceId == r.Code) > 0
                    && beasContext.Interruptions.Count(i =>
                        i.AplatzId == r.Code && i.StatusId == 0
                        && (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now
                        && (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now) == 0,
                "I" => r =>
                    beasContext.Interruptions.Count(i =>
                        i.AplatzId == r.Code && i.StatusId == 0
                        && (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now
                        && (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now) > 0,
                "W" => r =>
                    beasContext.WorkOrderTimeReceipts.Count(t => t.ResourceId == r.Code) == 0
                    && beasContext.Interruptions.Count(i =>
                        i.AplatzId == r.Code && i.StatusId == 0
                        && (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now
                        && (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now) == 0,
                _ => null
            };

            if (filter is null)
                return null;

            if (exclude)
            {
                // Negation must reuse the original parameter, because the body refers to that
                // exact ParameterExpression; a fresh parameter would leave the body unbound.
                var parameter = filter.Parameters[0];
                return Expression.Lambda<Func<ResourceDB, bool>>(Expression.Not(filter.Body), parameter);
            }

            return filter;
        }

        if (status is not null)
        {
            // Exclude is false here, so the filter is applied as built.
            var statusFilter = BuildStatusFilter(status, nameof(ResourceDto.Status), "eq", false);
            if (statusFilter is not null)
                resources = resources.Where(statusFilter);
        }

        // IsBooked and IsStopped repeat the filter's predicates, so the status shown matches the
        // status filtered on.
        var resourceTuples = resources
            .Select(r => new
            {
                r.Code,
                r.Name,
                r.LineCode,
                IsBooked = beasContext.WorkOrderTimeReceipts.Count(t =>
                    t.ResourceId == r.Code) > 0,
                IsStopped = beasContext.Interruptions.Count(i =>
                    i.AplatzId == r.Code && i.StatusId == 0
                    && (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now
                    && (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now) > 0
            })
            .ToList();

        var statusNow = dateTimeProvider.Now;

        var resourceCodes = resourceTuples.Select(r => r.Code).ToList();

        // Actual and planned totals both use this one window, derived from statusNow.
        var windowEnd = GetStatisticsDefaultWindowStart(statusNow);
        var windowStart = GetImputationDefaultWindowStart(statusNow);

        // Only receipts whose confirmation end falls inside the window count, and a group summing
        // to null becomes 0. Keys compare case-insensitively.
        var actualByResource = beasContext.WorkOrderTimeReceipts.AsNoTracking()
            .Where(t => t.ConfirmationEndDate.HasValue
                        && t.ConfirmationEndDate >= windowStart
                        && t.ConfirmationEndDate <= windowEnd)
            .GroupBy(t => t.ResourceId)
            .Select(g => new { g.Key, TotalHours = g.Sum(t => t.DurationTime) ?? 0 })
            .ToDictionary(x => x.Key, x => x.TotalHours, StringComparer.OrdinalIgnoreCase);

        var plannedByResource = WorkOrderSchedulingHelper.BuildPlannedByDay(new WorkSchedulingQueryParams
            {
                ResourceCodes = resourceCodes,
                WindowStart = windowStart,
                WindowEnd = windowEnd
            });

        // Stopped wins over booked, the same precedence as the status filter. This Select is
        // deferred, so the projection reruns over the in-memory data each time the result is
        // enumerated.
        return resourceTuples
            .Select(r => (
                r.Code,
                r.Name,
                Status: r.IsStopped ? "I"
                      : r.IsBooked ? "P"
                      : "W"))
            .Select(p =>
            {
                // Lookups use the normalized code while Id keeps the code as loaded.
                var rawResourceKey = NormalizeResourceCode(p.Code);

                // A resource with no receipts in the window leaves actualTotal at its default of
                // zero.
                actualByResource.TryGetValue(rawResourceKey, out var actualTotal);

                var plannedTotal = plannedByResource.TryGetValue(rawResourceKey, out var planned)
                    ? planned
                    : 0m;

                // For example, 5 actual and 8 planned hours give the two values, each passed
                // through FormatCapacity, joined as actual/planned.
                var capacity = $"{FormatCapacity(actualTotal)}/{FormatCapacity(plannedTotal)}";

                return new ResourceDto
                {
                    Id = p.Code,
                    Description = p.Name,
                    Status = p.Status,
                    Capacity = capacity
                };
            });
    }
}
