/*
 * Serves the cockpit's resource and work order grids from the database through Entity Framework
 * Core, and also gives status details for a single resource. Both grids take the same path: a base
 * query, then BuildFilter with a column map, then either a count or an ordered, paged projection,
 * so a total and its page come from the same rows. After paging, PopulateResourceWorkOrders adds
 * figures to resource rows and needs the period length from GetResourcePeriodDays.
 * PopulateOperationProgress does the same for work order rows. An interruption counts as active
 * when its StatusId is 0 and its range covers the current time, with null ends replaced by
 * sentinels.
 */
using System.Globalization;
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Errors;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Models.WorkOrder.WorkOrderRequest;
using BeasBusiness.Models.WorkOrder.WorkOrderAssigned;
using BeasBusiness.Models.WorkOrder.WorkOrderFinalized;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        /// <summary>
        /// Maps grid column names to expressions on ResourceDB for filtering. The "status" column
        /// has no stored value, so it is derived: "I" when an active interruption covers the
        /// current time, otherwise "P" when the resource has any time receipt, otherwise "W". An
        /// interruption takes precedence over receipts.
        /// </summary>
        private ExpressionFilterMap<ResourceDB> BuildResourcesGridMap()
        {
            // Read once when the map is built, so every status test in one query uses the same
            // instant.
            var now = DateTime.Now;
            Expression<Func<ResourceDB, string>> statusGetter = r =>
                beasContext.Interruptions.Any(i =>
                    i.AplatzId == r.Code &&
                    i.StatusId == 0 &&
                    (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now &&
                    (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now)
                    ? "I"
                    : (beasContext.WorkOrderTimeReceipts.Any(t => t.ResourceId == r.Code) ? "P" : "W");

            return new ExpressionFilterMap<ResourceDB>()
                .Text(
                    colName: "id",
                    getter: x => x.Code.TrimEnd()
                )
                .Text(
                    colName: "description",
                    getter: x => x.Description != null ? x.Description.TrimEnd() : null
                )
                .Custom(
                    colName: "status",
                    applyFilter: (filterOption, userPattern, op, negated) =>
                    {
                        // Compares the derived letter with the user's pattern as a whole. A user
                        // value of "P" matches only resources that have a receipt and no active
                        // interruption. Negation returns every resource whose letter differs.
                        if (negated)
                        {
                            return r => (beasContext.Interruptions.Any(i =>
                                    i.AplatzId == r.Code &&
                                    i.StatusId == 0 &&
                                    (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now &&
                                    (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now)
                                    ? "I"
                                    : (beasContext.WorkOrderTimeReceipts.Any(t => t.ResourceId == r.Code) ? "P" : "W")) != userPattern;
                        }

                        return r => (beasContext.Interruptions.Any(i =>
                                i.AplatzId == r.Code &&
                                i.StatusId == 0 &&
                                (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now &&
                                (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now)
                                ? "I"
                                : (beasContext.WorkOrderTimeReceipts.Any(t => t.ResourceId == r.Code) ? "P" : "W")) == userPattern;
                    },
                    statusGetter
                );
        }

        /// <summary>
        /// Returns the planning period in days as the "fert_kapanztag" setup value plus one. It
        /// returns 8 when the value is missing, is not a positive integer, or the read throws. For
        /// example, "7" gives 8 and "14" gives 15, while "0" or "abc" give 8.
        /// </summary>
        private async Task<int> GetResourcePeriodDays(CancellationToken cancellationToken)
        {
            try
            {
                // VariableId is trimmed in the query so padded keys still match, and only the
                // first row's value is used.
                var periodDaySetup = await beasContext.BeasSysSetup
                    .AsNoTracking()
                    .Where(s => s.VariableId.Trim() == "fert_kapanztag")
                    .Select(s => s.Value)
                    .FirstOrDefaultAsync(cancellationToken);

                if (int.TryParse(periodDaySetup?.Trim(), out var periodDayValue) && periodDayValue > 0)
                {
                    return periodDayValue + 1;
                }
            }
            catch
            {
                // Return the default period when the setup cannot be read or converted.
            }

            // Reached for missing, unparsable or non-positive values and after any caught
            // exception.
            return 8;
        }

        /// <summary>
        /// Keeps only non-group resources: rows whose IsGroupResource is null or holds anything
        /// other than "J".
        /// </summary>
        private IQueryable<ResourceDB> BuildResourcesBaseQuery()
        {
            return beasContext.Resources
                .AsNoTracking()
                .Where(r => r.IsGroupResource == null || r.IsGroupResource != "J");
        }

        /// <summary>
        /// Counts with the same base query and filter map as GetResourcesPage, so the total matches
        /// the rows paged there.
        /// </summary>
        private async Task<int> GetResourcesTotalCount(CancellationToken cancellationToken, GridQuery gridQuery)
        {
            var filteredQuery = BuildResourcesBaseQuery().BuildFilter(gridQuery.Filter, BuildResourcesGridMap());

            return await filteredQuery.CountAsync(cancellationToken);
        }

        /// <summary>
        /// Pages the filtered resources ordered by Code and projects each into a ResourceDto. Busy
        /// figures come from the resource's time receipts, and the available time is periodDays
        /// times 24, so 8 days gives 192.
        /// </summary>
        private async Task<List<ResourceDto>> GetResourcesPage(CancellationToken cancellationToken, GridQuery gridQuery, int periodDays)
        {
            var filteredQuery = BuildResourcesBaseQuery().BuildFilter(gridQuery.Filter, BuildResourcesGridMap());

            // A non-positive Skip becomes 0 and a non-positive Take falls back to 50 rows. Min and
            // Sum are cast to nullable types so that resources without receipts get null instead
            // of failing, and busy values are computed only when IsTvType is false.
            return await filteredQuery
                .OrderBy(r => r.Code)
                .Skip(gridQuery.Skip > 0 ? gridQuery.Skip : 0)
                .Take(gridQuery.Take > 0 ? gridQuery.Take : 50)
                .Select(r => new ResourceDto
                {
                    Id = r.Code.TrimEnd(),
                    Description = (r.Description ?? string.Empty).TrimEnd(),
                    IsTvType = r.IsTvType,
                    Capacity = FormatCapacity(r.Capacity ?? 0),
                    BusyFrom = r.IsTvType == false && r.IsGroupResource != "J" ? beasContext.WorkOrderTimeReceipts
                        .Where(t => t.ResourceId == r.Code)
                        .Min(t => (DateTime?)t.StartDate) : null,
                    SerialNumber = r.IsTvType == false && r.IsGroupResource != "J" ? beasContext.WorkOrderTimeReceipts
                        .Where(t => t.ResourceId == r.Code)
                        .Min(t => (int?)t.SerialNumber) : null,
                    ResourcesPlanningProduction = new WorkOrderPlanningProductionInfo
                    {
                        IsTvType = r.IsTvType,
                        IsGroupResource = r.IsGroupResource == "J",
                        BusyTimeResources = r.IsTvType == false && r.IsGroupResource != "J" ? beasContext.WorkOrderTimeReceipts
                            .Where(t => t.ResourceId == r.Code)
                            .Sum(t => (double?)t.ResourcesPlanningTime) : null,
                        AvailableResources = periodDays * 24
                    },
                    ResourcesProductionReport = new WorkOrderProductionReportInfo
                    {
                        IsTvType = r.IsTvType,
                        IsGroupResource = r.IsGroupResource == "J",
                        BusyTimeResources = r.IsTvType == false && r.IsGroupResource != "J" ? beasContext.WorkOrderTimeReceipts
                            .Where(t => t.ResourceId == r.Code)
                            .Sum(t => (double?)t.EffectiveDuration) : null,
                        AvailableResources = periodDays * 24
                    }
                }).ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Formats capacity with at most two decimals and a dot separator whatever the current
        /// culture. For example, 12.50 gives "12.5" and 3.456 gives "3.46". Zero is returned as "0"
        /// directly.
        /// </summary>
        private static string FormatCapacity(decimal value)
        {
            if (value == 0)
            {
                return "0";
            }

            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Loads, in one query, every open position that has both production time entries and time
        /// receipts. It then matches these to the paged resources in memory and sets each
        /// resource's planning totals.
        /// </summary>
        private async Task PopulateResourceWorkOrders(CancellationToken cancellationToken, List<ResourceDto> resources, int periodDays)
        {
            // Each position is attributed to the resource of one of its receipts, chosen by
            // FirstOrDefault without ordering. A position booked on several resources therefore
            // counts under only one of them.
            var workOrders = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(wop => !wop.Closed && 
                    beasContext.ProductionTimes.Any(l =>
                    l.BelnrId == wop.DocEntry && l.BelposId == wop.LineNumber) &&
                    beasContext.WorkOrderTimeReceipts.Any(t =>
                    t.DocEntry == wop.DocEntry && t.LineNumber == wop.LineNumber))
                .Select(wop => new
                {
                    ResourceId = beasContext.WorkOrderTimeReceipts
                        .Where(t => t.DocEntry == wop.DocEntry && t.LineNumber == wop.LineNumber)
                        .Select(t => t.ResourceId)
                        .FirstOrDefault(),
                    DocEntry = wop.DocEntry,
                    LineNumber = wop.LineNumber,
                    OperationDescription = wop.StepDescription,
                    OrderNumber = wop.DocEntry,
                    ItemCode = wop.ItemCode,
                    Description = wop.ItemName,
                    TimeResources = wop.ResourcesPlanningTime,
                    ProductionProgress = wop.ProductionProgress ?? 0,
                    Status = wop.PlanningStatus,
                    ClosedQtyProgress = wop.ClosedQtyProgress ?? 0,
                    ProducedQty = wop.ProducedQty,
                    PlannedQty = wop.QuantityPlanned,
                    ClosedQty = wop.QuantityClosed,
                    ProgressRate = wop.ProgressRate,
                    DueDate = wop.DueDate,
                    ListId = wop.ListId,
                    StartCycleId = wop.StartCycleId,
                    EndCycleId = wop.EndCycleId
                })
                .ToListAsync(cancellationToken);
            // Hours in the period, shared by every resource below; for example, 8 days gives 192.
            var availableResources = periodDays * 24;

            foreach (var resource in resources)
            {
                // ResourceId is trimmed to match resource.Id, which GetResourcesPage already
                // trimmed. A resource with no matching positions gets zero sums.
                var resourceWorkOrders = workOrders.Where(wo => wo.ResourceId?.TrimEnd() == resource.Id).ToList();
                // ProductionProgressRate is the planned time divided by the period's hours. For
                // example, 96 planned against 8 days gives 96 / 192.
                resource.WorkOrdersPlanningProductionInfoDto = new WorkOrderPlanningProductionInfoDto
                {
                    TimeResources = resourceWorkOrders.Sum(wo => wo.TimeResources),
                    IsGroupResource = resource.IsGroupResource,
                    IsTvType = resource.IsTvType,
                    AvailableResources = availableResources,
                    ProductionProgressRate = resourceWorkOrders.Sum(wo => wo.TimeResources) / availableResources,
                    ClosedQtyProgress = resourceWorkOrders.Sum(wo => wo.ClosedQtyProgress)

                };
            }
        }

        /// <summary>
        /// Reports the resource as running when any open position has production time entries and
        /// the resource has any time receipt; the receipt test is not tied to that position. Start
        /// and Finish are the earliest StartDate and latest EndDate across all of the resource's
        /// receipts, and both are null when nothing matches.
        /// </summary>
        private async Task<ProductionStatusInfo> GetProductionStatus(CancellationToken cancellationToken, string resourceId)
        {
            var activePosition = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(p => !p.Closed &&
                    beasContext.ProductionTimes.Any(l =>
                        l.BelnrId == p.DocEntry && l.BelposId == p.LineNumber) &&
                    beasContext.WorkOrderTimeReceipts.Any(r => r.ResourceId == resourceId))
                .Select(p => new
                {
                    Start = beasContext.WorkOrderTimeReceipts
                        .Where(r => r.ResourceId == resourceId)
                        .Min(r => (DateTime?)r.StartDate),
                    Finish = beasContext.WorkOrderTimeReceipts
                        .Where(r => r.ResourceId == resourceId)
                        .Max(r => (DateTime?)r.EndDate),
                })
                .FirstOrDefaultAsync(cancellationToken);

            // Running depends only on whether a row was found, and the description is a fixed
            // text.
            return new ProductionStatusInfo
            {
                Running = activePosition != null,
                Start = activePosition?.Start,
                Finish = activePosition?.Finish,
                OperationUserDescription = UserError.ResourceProductionStatusDescription
            };
        }

        /// <summary>
        /// Finds the first interruption for the resource that has StatusId 0 and a range covering
        /// the current time. A null DateFrom is treated as open at the start and a null DateTo as
        /// open at the end.
        /// </summary>
        private async Task<InterruptionStatusInfo> GetInterruptionStatus(CancellationToken cancellationToken, string resourceId)
        {
            var now = DateTime.Now;
            var activeInterruption = await beasContext.Interruptions
                .AsNoTracking()
                .Where(i => i.AplatzId == resourceId &&
                    i.StatusId == 0 &&
                    (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now &&
                    (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now)
                .Select(i => new
                {
                    Id = i.Id,
                    Start = (DateTime?)i.DateFrom,
                    Finish = (DateTime?)i.DateTo,
                    OperationUserDescription = UserError.ResourceInterruptionStatusDescription
                })
                .FirstOrDefaultAsync(cancellationToken);

            // Start and Finish keep the stored, possibly null, dates rather than the sentinels, so
            // an open-ended interruption reports a null Finish.
            return new InterruptionStatusInfo
            {
                Running = activeInterruption != null,
                Start = activeInterruption?.Start,
                Finish = activeInterruption?.Finish,
                OperationUserDescription = UserError.ResourceInterruptionStatusDescription
            };
        }

        /// <summary>
        /// Returns a fixed running waiting status without reading the database. Task.FromResult
        /// only gives it the same async shape as the other status methods.
        /// </summary>
        private async Task<WaitingStatusInfo> GetWaitingStatus(CancellationToken cancellationToken, string resourceId)
        {
            return await Task.FromResult(new WaitingStatusInfo
            {
                Running = true,
                OperationUserDescription = UserError.ResourceWaitingStatusDescription
            });
        }

        /// <summary>
        /// Selects open positions that have production time entries or time receipts; unlike
        /// PopulateResourceWorkOrders, either one is enough.
        /// </summary>
        private IQueryable<WorkOrderPositionDB> BuildWorkOrdersBaseQuery()
        {
            return beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(p => p.Closed == false && (
                    beasContext.ProductionTimes.Any(l =>
                        l.BelnrId == p.DocEntry && l.BelposId == p.LineNumber) ||
                    beasContext.WorkOrderTimeReceipts.Any(r =>
                        r.DocEntry == p.DocEntry && r.LineNumber == p.LineNumber)));
        }

        /// <summary>
        /// Uses the same base query and filter map as GetWorkOrdersPage, so the total matches the
        /// rows paged there.
        /// </summary>
        private async Task<int> GetWorkOrdersTotalCount(CancellationToken cancellationToken, GridQuery gridQuery)
        {
            var filteredQuery = BuildWorkOrdersBaseQuery()
                .BuildFilter(gridQuery.Filter, WorkOrdersGridMap);

            return await filteredQuery.CountAsync(cancellationToken);
        }

        private async Task<List<CockpitWorkOrderDto>> GetWorkOrdersPage(CancellationToken cancellationToken, GridQuery gridQuery)
        {
            // The Where repeats the base condition, so the filtered set is the same one that
            // GetWorkOrdersTotalCount counts.
            var filteredQuery = BuildWorkOrdersBaseQuery()
                .Where(p => p.Closed == false && (
                    beasContext.ProductionTimes.Any(l =>
                        l.BelnrId == p.DocEntry && l.BelposId == p.LineNumber) ||
                    beasContext.WorkOrderTimeReceipts.Any(r =>
                        r.DocEntry == p.DocEntry && r.LineNumber == p.LineNumber)))
                .BuildFilter(gridQuery.Filter, WorkOrdersGridMap);

            // Sorts by largest planned time first; a non-positive Skip becomes 0 and a
            // non-positive Take becomes 50. Id is the order's DocEntry, so positions of the same
            // order share an Id.
            var workOrderPositions = await filteredQuery
                .OrderByDescending(p => p.ResourcesPlanningTime)
                .Skip(gridQuery.Skip > 0 ? gridQuery.Skip : 0)
                .Take(gridQuery.Take > 0 ? gridQuery.Take : 50)
                .Select(p => new CockpitWorkOrderDto
                {
                    Id = p.DocEntry,
                    WorkOrderPositionDto = p.ToDto(),
                    WorkOrderPlanningProductionInfoDto = p.ToPlanningProductionInfo(),
                })
                .ToListAsync(cancellationToken);

            // Progress needs separate queries per row, so it runs after the page is loaded and
            // only for the paged rows.
            await PopulateOperationProgress(cancellationToken, workOrderPositions);

            return workOrderPositions;
        }

        /// <summary>
        /// Runs three queries per paged row against its order's DocEntry: the first position by
        /// LineNumber and whether it is the last one, the number of positions, and the number of
        /// production time entries joined to them. A row whose order has no positions keeps its
        /// flags unchanged.
        /// </summary>
        private async Task PopulateOperationProgress(CancellationToken cancellationToken, List<CockpitWorkOrderDto> workOrders)
        {
            foreach (var workOrder in workOrders)
            {
                // IsLastOperation is true only when no position of the same order has a higher
                // LineNumber. For the first position, that means the order has a single position.
                var progressData = await beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .Where(wop => wop.DocEntry == workOrder.Id)
                    .OrderBy(wop => wop.LineNumber)
                    .Select(wop => new
                    {
                        wop.IdCapacity,
                        IsLastOperation = !beasContext.WorkOrdersPositions.Any(o =>
                            o.DocEntry == wop.DocEntry && o.LineNumber > wop.LineNumber)
                    })
                    .FirstOrDefaultAsync(cancellationToken);

                var plannedCapacitiesCount = await beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .CountAsync(wop => wop.DocEntry == workOrder.Id, cancellationToken);

                // Joins each position's IdCapacity to ProductionTimes.BelposId within the same
                // order and counts the joined rows. A position with two matching entries counts
                // twice, so this count can exceed the planned count.
                var executedCapacitiesCount = await beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .Where(wop => wop.DocEntry == workOrder.Id)
                    .Select(wop => wop.IdCapacity)
                    .Join(
                        beasContext.ProductionTimes.Where(pt => pt.BelnrId == workOrder.Id),
                        a => a,
                        pt => pt.BelposId,
                        (a, pt) => pt.StartorderId)
                    .CountAsync(cancellationToken);

                if (progressData != null)
                {
                    // IsOnSchedule requires the two counts to be equal. For example, 3 positions
                    // with matching entries for only 2 of them gives 3 versus 2, so the result is
                    // false.
                    bool allCapacitiesProcessed = plannedCapacitiesCount == executedCapacitiesCount;
                    bool workOrderFinishedOperations = workOrder.WorkOrderPositionDto.ListId == 1;

                    // For an order with positions 10 and 20, the result is true because position
                    // 10 is not the last one. For a single-position order, the result is true only
                    // when ListId is 1.
                    workOrder.HasFinalOperation = !progressData.IsLastOperation || workOrderFinishedOperations;
                    workOrder.IsOnSchedule = allCapacitiesProcessed;
                    workOrder.OperationsProcessed = executedCapacitiesCount;
                }
            }
        }
    }
}
