using BeasBusiness.Data;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanning;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanningLink;
using BeasBusiness.Models.WorkOrder.WorkOrderPool;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Puts one production document's positions on the calendar: routing times, the resource group
/// reservations behind them, the pool entries the scheduling board reads, and the planning trees.
///
/// Dispatching is deliberately a replacement, not an incremental step: a document can be
/// changed in a source system, so its plan is rebuilt from its current shape.
/// </summary>
internal sealed class DispatchRunner
{
    private const int MaxLevels = 20;
    private const string LivePlanningId = "";
    private const string DeliveryResourceLabel = "Delivery";
    private const string ReservationTypeResource = "A";
    private const string PlanningTypeResource = "R";
    private const string PlanningTypeExternal = "F";
    private const string PlanningTypeDelivery = "L";

    private readonly BeasDbContext beasContext;
    private readonly DispatchPlanReader planReader;
    private readonly ResourceCalendarReader calendarReader;
    private readonly ILogger logger;

    private int positionsScheduled;
    private int operationsScheduled;
    /// <summary>
    /// Row numbers keep counting across all positions and delivery nodes in one run.
    /// </summary>
    private int rowNumber = 1;
    private string carriedReservationType = "";

    private readonly List<WorkOrderPlanningDB> planningRows = [];
    private readonly List<WorkOrderPlanningLinkDB> planningLinks = [];

    public DispatchRunner(BeasDbContext beasContext, DispatchPlanReader planReader,
        ResourceCalendarReader calendarReader, ILogger logger)
    {
        this.beasContext = beasContext;
        this.planReader = planReader;
        this.calendarReader = calendarReader;
        this.logger = logger;
    }

    /// <summary>
    /// Works through a production document's positions, assemblies before the parts that
    /// feed them, scheduling each one so that it finishes by the delivery date. A sub-assembly
    /// is finished before its parent's first operation, and the parent is the position whose
    /// delivery date drives the scheduling.
    /// </summary>
    public async Task<DispatchOutcome> RunAsync(int docEntry, string? priorityId, CancellationToken ct = default)
    {
        if (await planReader.UsesLeadTimeMethodAsync(ct))
        {
            return Refuse(DispatchRefusal.LeadTimeMethod,
                "the company calculates dates from the item's lead time (calcstdmtd = 1)");
        }

        var positions = await planReader.ReadPositionsAsync(docEntry, ct);
        // A document with no positions is reported as success with nothing written.
        if (positions.Count == 0)
        {
            logger.LogInformation("Dispatch {DocEntry}: no positions to schedule.", docEntry);
            return new DispatchOutcome(DispatchRefusal.None);
        }

        // The routing is read up front so that a document with a method that carries no
        // schedule parameters is refused before anything is written.
        var routings = new Dictionary<int, IReadOnlyList<DispatchOperation>>();
        foreach (var position in positions)
        {
            var operations = await planReader.ReadOperationsAsync(docEntry, position, ct);
            if (operations.Refusal != DispatchRefusal.None)
            {
                logger.LogInformation("Dispatch {DocEntry} refused: {Detail}", docEntry, operations.RefusalDetail);
                return Refuse(operations.Refusal, operations.RefusalDetail);
            }

            routings[position.LineNumber] = operations.Operations;
        }

        // Both priority reads fall back to neutral values when no priority is given.
        var transitPercent = await ReadTransitPercentAsync(priorityId, ct);
        var immediateOrder = await IsImmediateOrderAsync(priorityId, ct);

        // The calendars are read in one request, not one per operation.
        var calendarResources = routings.Values.SelectMany(operations => operations)
            .SelectMany(operation => operation.Scheduling.CalendarResources)
            .Where(resource => !string.IsNullOrWhiteSpace(resource))
            .Distinct()
            .ToList();
        var oldestDelivery = positions.Max(p => p.DeliveryDate).Date;

        // The calendar window runs from 730 days before the latest delivery date up to that date,
        // so every position's backward schedule reads preloaded days through GetDay.
        await calendarReader.PreloadAsync(calendarResources, oldestDelivery.AddDays(-730), oldestDelivery, ct);

        await using var transaction = beasContext.Database.CurrentTransaction == null
            ? await beasContext.Database.BeginTransactionAsync(ct)
            : null;

        // All live links of the document are removed once up front. Per-position cleanup then
        // repeats this for each line it reschedules.
        await beasContext.WorkOrderPlanningLinks
            .Where(l => l.DocEntry == docEntry && l.PlanningId == LivePlanningId)
            .ExecuteDeleteAsync(ct);

        foreach (var position in positions.Where(p => p.Level == 0))
        {
            var deliveryEnd = position.DeliveryDate.Date;

            // Adding 1439 minutes moves the seed to 23:59 on the delivery day, so the backward
            // schedule may use the whole delivery day and not stop at midnight before it.
            deliveryEnd = deliveryEnd.AddMinutes(1439);

            var refusal = await ScheduleTreeAsync(docEntry, position, positions, routings, deliveryEnd,
                string.Empty, level: 0, topItemCode: position.ItemCode, topQuantity: position.Quantity,
                transitPercent, immediateOrder, ct);
            if (refusal != DispatchRefusal.None)
            {
                return Refuse(refusal, $"position {position.LineNumber} does not fit in the working time available");
            }

            // The last operation, meaning the highest SortId with the lowest PosId on ties, is
            // linked to the delivery node. A routing with no operations yields null, and then no
            // link is written.
            var lastPosId = routings[position.LineNumber].OrderByDescending(o => o.Scheduling.SortId).ThenBy(o => o.PosId)
                .Select(o => (int?) o.PosId).FirstOrDefault();
            AddDeliveryRow(docEntry, position, lastPosId);
        }

        // Planning rows and links are buffered in memory and added together after every tree is
        // scheduled.
        beasContext.WorkOrderPlannings.AddRange(planningRows);
        beasContext.WorkOrderPlanningLinks.AddRange(planningLinks);
        await beasContext.SaveChangesAsync(ct);

        var (start, end) = await AggregateHeaderAsync(docEntry, ct);
        if (transaction != null)
        {
            await transaction.CommitAsync(ct);
        }

        return new DispatchOutcome(DispatchRefusal.None, null, start, end, positionsScheduled, operationsScheduled);
    }

    private static DispatchOutcome Refuse(DispatchRefusal refusal, string? detail)
    {
        return new DispatchOutcome(refusal, detail);
    }

    /// <summary>
    /// Schedules a position and then the positions that feed it, each one finishing by the
    /// delivery date of the position above it. A sub-assembly is to be finished before its
    /// parent's first operation, and its parts before the sub-assembly. A refused child
    /// propagates, because a tree that cannot be finished on time is not dispatched.
    /// </summary>
    private async Task<DispatchRefusal> ScheduleTreeAsync(int docEntry, DispatchPosition position,
        List<DispatchPosition> allPositions, Dictionary<int, IReadOnlyList<DispatchOperation>> routings,
        DateTime seed, string parentStructure, int level, string topItemCode, decimal topQuantity,
        decimal transitPercent, bool immediateOrder, CancellationToken ct)
    {
        static SchedulingOperation WithTransitPercent(SchedulingOperation o, decimal percent)
        {
            // Transit days are scaled by the priority's percentage. For example, 4 transit days at
            // 50 percent become 2. At exactly 100 the operation is passed through unchanged.
            return percent == 100 ? o : o with { TransitDays = o.TransitDays * percent / 100m };
        }

        // Beyond the depth cap the branch is left unscheduled and the result is still None, so
        // this does not refuse the document.
        if (level >= MaxLevels)
        {
            logger.LogWarning("Dispatch {DocEntry}: assembly nesting deeper than {Max} levels, stopping.",
                docEntry, MaxLevels);
            return DispatchRefusal.None;
        }

        // A top position repeats its own line number, and a child appends its line to the parent's
        // path. For example, document 500, top line 3 gives "500.3.3.", its child line 7 gives
        // "500.3.7.", and that child's child line 9 gives "500.3.7.9.".
        var structureInfo = parentStructure.Length == 0
            ? $"{docEntry}.{position.LineNumber}.{position.LineNumber}."
            : $"{docEntry}.{parentStructure}{position.LineNumber}.";

        // The position's previous plan is removed before the new one is written, because
        // dispatching rebuilds the plan rather than adding to it.
        await ClearPositionPlanAsync(docEntry, position.LineNumber, ct);

        var operations = routings[position.LineNumber];
        var result = BackwardScheduler.ScheduleFrom(seed, operations.Select(o => WithTransitPercent(o.Scheduling, transitPercent)).ToList(),
            (resource, day) => calendarReader.GetDay(resource, day));

        if (!result.Scheduled)
        {
            logger.LogWarning("Dispatch {DocEntry}/{LineNumber}: {Refusal}",
                docEntry, position.LineNumber, result.Refusal);
            return DispatchRefusal.DoesNotFit;
        }

        await WritePositionPlanAsync(docEntry, position, operations, result, structureInfo, seed,
            topItemCode, topQuantity, immediateOrder, ct);

        // A position with no operations passes its own seed on to its children.
        var earliestStart = result.Operations.Count == 0 ? seed : result.Operations.Min(o => o.TotalStartDate);
        foreach (var child in allPositions.Where(p => p.ParentLineNumber == position.LineNumber))
        {
            // By default a child must be finished by the parent's earliest start. When it feeds a
            // specific operation that was scheduled, it only has to be finished by that
            // operation's start.
            var childSeed = earliestStart;
            if (child.ParentOperationId > 0)
            {
                var fed = result.Operations.FirstOrDefault(o => o.PosId == child.ParentOperationId);
                if (fed != null)
                {
                    childSeed = fed.StartDate;
                }
            }

            var refusal = await ScheduleTreeAsync(docEntry, child, allPositions, routings, childSeed,
                $"{parentStructure}{position.LineNumber}.", level + 1,
                topItemCode, topQuantity, transitPercent, immediateOrder, ct);
            if (refusal != DispatchRefusal.None)
            {
                return refusal;
            }
        }

        // This runs after all children are scheduled, so the position's dates are written once its
        // whole subtree has been written.
        await AggregatePositionAsync(docEntry, position.LineNumber, seed, level == 0, ct);
        return DispatchRefusal.None;
    }

    /// <summary>
    /// Removes the reservations, planning rows, planning links and pool entries this document
    /// wrote for a position.
    /// </summary>
    private async Task ClearPositionPlanAsync(int docEntry, int lineNumber, CancellationToken ct)
    {
        await beasContext.ResourceAllocations
            .Where(r => r.DocumentId == docEntry && r.DocumentPositionId == lineNumber
                && r.Type == LivePlanningId)
            .ExecuteDeleteAsync(ct);

        await beasContext.WorkOrderPlannings
            .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber
                && p.PlanningId == LivePlanningId)
            .ExecuteDeleteAsync(ct);

        await beasContext.WorkOrderPlanningLinks
            .Where(l => l.DocEntry == docEntry && l.LineNumber == lineNumber
                && l.PlanningId == LivePlanningId)
            .ExecuteDeleteAsync(ct);

        // Pool entries are removed by document and line alone, with no planning id filter.
        await beasContext.WorkOrderPools
            .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber)
            .ExecuteDeleteAsync(ct);
    }

    /// <summary>
    /// Writes a scheduled routing, the reservations behind it, the pool entries the board
    /// reads, and the planning tree of the position.
    /// </summary>
    private async Task WritePositionPlanAsync(int docEntry, DispatchPosition position,
        IReadOnlyList<DispatchOperation> operations, SchedulingResult result,
        string structureInfo, DateTime seed, string topItemCode, decimal topQuantity,
        bool immediateOrder, CancellationToken ct)
    {
        var byPosId = operations.ToDictionary(o => o.PosId);
        // Processing order runs from the highest SortId down, matching the backward direction.
        // Entries after an operation's index are the ones processed before it in time.
        var processingOrder = operations.OrderByDescending(o => o.Scheduling.SortId).ThenBy(o => o.PosId).ToList();

        string? previousNumber = null;
        foreach (var scheduled in result.Operations)
        {
            var operation = byPosId[scheduled.PosId];

            var routing = await beasContext.WorkOrderRoutings.FirstOrDefaultAsync(
                a => a.DocEntry == docEntry && a.LineNumber == position.LineNumber && a.PosId == scheduled.PosId, ct);
            // An operation without a stored routing row gets no reservation, pool entry or
            // planning row.
            if (routing == null)
            {
                continue;
            }

            routing.TotalStartDate = scheduled.TotalStartDate;
            routing.StartDate = scheduled.StartDate;
            routing.EndDate = scheduled.EndDate;
            routing.TotalEndDate = scheduled.TotalEndDate;
            routing.WaitStartDate = scheduled.WaitStartDate;
            routing.WaitEndDate = scheduled.WaitEndDate;
            routing.TransferStartDate = scheduled.TransferStartDate;
            routing.TransferEndDate = scheduled.TransferEndDate;
            routing.RowNumber = rowNumber;
            routing.DateOverlap = 0;
            routing.StructureInfo = structureInfo;

            await AddReservationAsync(docEntry, position, operation, scheduled, topItemCode, topQuantity, ct);
            await AddPoolEntryAsync(docEntry, position, operation, scheduled, processingOrder, immediateOrder, ct);

            var number = PlanningNumber(docEntry, position.LineNumber, scheduled.PosId);
            planningRows.Add(new WorkOrderPlanningDB
            {
                PlanningId = LivePlanningId,
                Number = number,
                DocEntry = docEntry,
                LineNumber = position.LineNumber,
                PosId = scheduled.PosId,
                PosId2 = 0,
                RowNumber = rowNumber,
                ApsView = operation.ApsView,
                StructureInfo = structureInfo,
                ResourceId = operation.Resource,
                ResourceType = scheduled.External ? PlanningTypeExternal : PlanningTypeResource,
                DateOverlap = 0,
                TotalStartDate = scheduled.TotalStartDate,
                StartDate = scheduled.StartDate,
                EndDate = scheduled.EndDate,
                TotalEndDate = scheduled.TotalEndDate,
                DurationMinutes = scheduled.DurationMinutes
            });

            if (previousNumber != null)
            {
                // Each operation is linked back to the one before it in the result order, forming
                // a chain within the position.
                planningLinks.Add(new WorkOrderPlanningLinkDB
                {
                    PlanningId = LivePlanningId,
                    FromNumber = number,
                    ToNumber = previousNumber,
                    DocEntry = docEntry,
                    LineNumber = position.LineNumber,
                    LinkType = PlanningTypeResource
                });
            }

            previousNumber = number;

            rowNumber++;
            operationsScheduled++;
        }

        positionsScheduled++;
    }

    /// <summary>
    /// Reserves an operation on its resource and its parallel resources, one row per
    /// reserved slice.
    /// </summary>
    private async Task AddReservationAsync(int docEntry, DispatchPosition position,
        DispatchOperation operation, ScheduledOperation scheduled,
        string topItemCode, decimal topQuantity, CancellationToken ct)
    {
        // carriedReservationType starts empty and becomes "E" after the first operation that has
        // reservations. It keeps that value for the rest of the run, across positions, so the
        // runner's state is meant for a single RunAsync.
        if (scheduled.Reservations.Count == 0)
        {
            // Nothing is reserved, so a single row of the carried reservation type is
            // written for the operation's span.
            beasContext.ResourceAllocations.Add(NewReservation(docEntry, position,
                operation.Resource, scheduled.PosId, carriedReservationType,
                scheduled.StartDate, scheduled.EndDate, 0, 0, string.Empty, topItemCode, topQuantity));
            return;
        }

        foreach (var slice in scheduled.Reservations)
        {
            var calendarWeek = await CalendarWeekAsync(slice.Start, ct);

            foreach (var parallel in operation.Scheduling.EffectiveParallelResources)
            {
                beasContext.ResourceAllocations.Add(NewReservation(docEntry, position,
                    parallel.Code, scheduled.PosId, parallel.Type, slice.Start, slice.End, calendarWeek,
                    SchedulingTime.RoundToMinutes(slice.Minutes / 100m * parallel.SharePercent),
                    parallel.Group ?? string.Empty, topItemCode, topQuantity));
            }

            beasContext.ResourceAllocations.Add(NewReservation(docEntry, position,
                operation.Resource, scheduled.PosId, ReservationTypeResource,
                slice.Start, slice.End, calendarWeek, slice.Minutes, operation.ResourceGroup ?? string.Empty,
                topItemCode, topQuantity));
        }

        // The main reservations have been written, so a following operation without its own
        // reservations is written as an extension.
        carriedReservationType = "E";
    }

    /// <summary>
    /// Builds one reservation row, stamped with the document and position it belongs to.
    /// </summary>
    private static ResourceAllocationDB NewReservation(int docEntry, DispatchPosition position,
        string resource, int posId, string reservationType, DateTime start, DateTime end,
        int calendarWeek, int minutes, string group, string topItemCode, decimal topQuantity)
    {
        return new ResourceAllocationDB
        {
            Type = string.Empty,
            Number = 0,
            ResourceType = reservationType,
            Resource = resource,
            DocumentId = docEntry,
            DocumentPositionId = position.LineNumber,
            PositionId = posId,
            StartDate = start,
            EndDate = end,
            CalendarWeek = calendarWeek,
            TimeMinutes = minutes,
            DocEntry = 0,
            LineNumber = 0,
            ItemCode = topItemCode,
            Originator = string.Empty,
            OriginatorQuantity = topQuantity,
            OriginatorAssembly = position.ItemCode,
            OriginatorAssemblyQuantity = position.Quantity,
            Group = group
        };
    }

    /// <summary>
    /// Gives an operation the pool entry the board reads for it, marked available ('J') or
    /// not ('N'), on the pool number resolved for its resource.
    /// </summary>
    private async Task AddPoolEntryAsync(int docEntry, DispatchPosition position,
        DispatchOperation operation, ScheduledOperation scheduled,
        List<DispatchOperation> processingOrder, bool immediateOrder, CancellationToken ct)
    {
        var available = await IsAvailableAsync(docEntry, position.LineNumber, operation, processingOrder, ct)
            ? "J"
            : "N";

        // The availability flag is resolved first because an unavailable operation goes to pool 0
        // unless the order is immediate.
        var poolId = await ResolvePoolIdAsync(operation, available, immediateOrder, ct);

        beasContext.WorkOrderPools.Add(new WorkOrderPoolDB
        {
            ResourceId = operation.Resource,
            PoolId = poolId,
            DocEntry = docEntry,
            LineNumber = position.LineNumber,
            PosId = scheduled.PosId,
            Description = string.Empty,
            StartDate = scheduled.StartDate,
            EndDate = scheduled.EndDate,
            Available = available,
            TimeHours = scheduled.DurationMinutes / 60m
        });
    }

    /// <summary>
    /// Works out whether the operation is available: it is when no earlier operation reports
    /// feedback, and otherwise when the nearest earlier operation that reports feedback is
    /// closed or has a good quantity reported.
    /// </summary>
    private async Task<bool> IsAvailableAsync(int docEntry, int lineNumber, DispatchOperation operation,
        List<DispatchOperation> processingOrder, CancellationToken ct)
    {
        var index = processingOrder.FindIndex(o => o.PosId == operation.PosId);
        // An operation that is not found, or is last in backward order (the first one processed),
        // has no earlier operation to wait for.
        if (index < 0 || index == processingOrder.Count - 1)
        {
            return true;
        }

        for (var i = index + 1; i < processingOrder.Count; i++)
        {
            var earlier = processingOrder[i];
            if (!earlier.ReportsFeedback)
            {
                continue;
            }

            if (earlier.Closed)
            {
                return true;
            }

            // Only good quantity counts, and cancelled bookings are excluded. Any positive total
            // makes the following operation available.
            var acknowledged = await beasContext.ProductionTimes.AsNoTracking()
                .Where(t => t.BelnrId == docEntry && t.BelposId == lineNumber && t.PosId == earlier.PosId
                    && (t.Cancel == null || t.Cancel == 0))
                .SumAsync(t => t.MengeGut ?? 0, ct);

            return acknowledged > 0;
        }

        return true;
    }

    /// <summary>
    /// Resolves the pool number an operation is scheduled on. An immediate order takes the
    /// lowest pool number of its resource; otherwise the operation joins the highest pool
    /// number until that pool has reached the operation's pool limit.
    /// </summary>
    private async Task<int> ResolvePoolIdAsync(DispatchOperation operation, string available,
        bool immediateOrder, CancellationToken ct)
    {
        if (immediateOrder)
        {
            var existing = await beasContext.WorkOrderPools.AsNoTracking()
                .Where(p => p.ResourceId == operation.Resource && p.PoolId > 0)
                .MinAsync(p => (int?) p.PoolId, ct);

            // A null or zero minimum falls back to pool 1.
            return (existing ?? 0) == 0 ? 1 : (int) existing!;
        }

        if (available == "N")
        {
            return 0;
        }

        // A pool limit of 0 means no limit, so the operation always goes to pool 1.
        if (operation.PoolLimit == 0)
        {
            return 1;
        }

        var poolIds = await beasContext.WorkOrderPools.AsNoTracking()
            .Where(p => p.ResourceId == operation.Resource && p.PoolId != 0)
            .Select(p => p.PoolId)
            .ToListAsync(ct);

        // With no numbered pools, both highest and lowest are 1.
        var highest = poolIds.Count == 0 ? 1 : poolIds.Max();
        var lowest = poolIds.Count == 0 ? 1 : poolIds.Min();

        // When the resource has no numbered pools yet, pool 1 is used.
        if (poolIds.Count == 0)
        {
            return 1;
        }

        var pools = await beasContext.WorkOrderPools.AsNoTracking()
            .Where(p => p.ResourceId == operation.Resource && p.PoolId == highest)
            .SumAsync(p => p.TimeHours ?? 0, ct);

        // The hours already on the highest pool are compared with the limit. For example, with a
        // limit of 40 and 38 hours booked the operation joins that pool; with 40 hours booked it
        // opens the next one.
        return pools >= operation.PoolLimit ? highest + 1 : highest;
    }

    /// <summary>
    /// Writes the delivery node below a position's structure, linked from the position's
    /// last operation.
    /// </summary>
    private void AddDeliveryRow(int docEntry, DispatchPosition position, int? lastOperationPosId)
    {
        var delivery = position.DeliveryDate.Date;
        // Like the scheduling seed, the delivery node sits at 23:59 on the delivery day.
        var moment = delivery.AddMinutes(1439);
        // Operation 0 is used so the delivery node gets its own key within the position.
        var number = PlanningNumber(docEntry, position.LineNumber, 0);

        planningRows.Add(new WorkOrderPlanningDB
        {
            PlanningId = LivePlanningId,
            Number = number,
            DocEntry = docEntry,
            LineNumber = position.LineNumber,
            PosId = 0,
            PosId2 = 0,
            RowNumber = rowNumber,
            ResourceId = DeliveryResourceLabel,
            ResourceType = PlanningTypeDelivery,
            DateOverlap = 0,
            TotalStartDate = moment,
            StartDate = moment,
            EndDate = moment,
            TotalEndDate = moment
        });

        if (lastOperationPosId != null)
        {
            planningLinks.Add(new WorkOrderPlanningLinkDB
            {
                PlanningId = LivePlanningId,
                FromNumber = PlanningNumber(docEntry, position.LineNumber, lastOperationPosId.Value),
                ToNumber = number,
                DocEntry = docEntry,
                LineNumber = position.LineNumber,
                LinkType = PlanningTypeResource
            });
        }

        rowNumber++;
    }

    /// <summary>
    /// Writes a position's start and end dates from its open, active routing rows: the
    /// earliest start and the latest total end. A position without such rows takes the
    /// fallback date. A top position also gets its structure start date and is not fixed.
    /// </summary>
    private async Task AggregatePositionAsync(int docEntry, int lineNumber, DateTime fallback, bool isTopLevel,
        CancellationToken ct)
    {
        // Routing rows changed through tracked entities are saved first, so the query below sees
        // the newly scheduled dates. This save also flushes the reservations and pool entries
        // added so far.
        await beasContext.SaveChangesAsync(ct);

        var dates = await beasContext.WorkOrderRoutings.AsNoTracking()
            .Where(a => a.DocEntry == docEntry && a.LineNumber == lineNumber && !a.Closed
                && (a.Active == null || a.Active != "N"))
            .GroupBy(a => 1)
            .Select(g => new
            {
                Start = g.Select(a => a.StartDate).Min(),
                End = g.Select(a => a.TotalEndDate).Max()
            })
            .FirstOrDefaultAsync(ct);

        var position = await beasContext.WorkOrdersPositions
            .FirstOrDefaultAsync(p => p.DocEntry == docEntry && p.LineNumber == lineNumber, ct);
        if (position == null)
        {
            return;
        }

        // When no open, active routing row exists, the position collapses to the seed date for
        // both start and end.
        position.StartDate = dates?.Start ?? fallback;
        position.EndDate = dates?.End ?? fallback;

        // Only top positions carry a structure start date, and they are marked as not fixed so
        // later dispatches may move them again.
        if (isTopLevel)
        {
            position.StartStructureDate = position.StartDate;
            position.StartDateFixed = "N";
        }

        await beasContext.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Writes the order header's start and end dates from its open positions that take part
    /// in capacity planning: the earliest start and the latest end.
    /// </summary>
    private async Task<(DateTime? Start, DateTime? End)> AggregateHeaderAsync(int docEntry, CancellationToken ct)
    {
        var structure = await beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(p => p.DocEntry == docEntry && !p.Closed && p.StartCapacityPlanning == 1)
            .GroupBy(p => 1)
            .Select(g => new
            {
                Start = g.Select(p => p.StartDate).Min(),
                End = g.Select(p => p.EndDate).Max()
            })
            .FirstOrDefaultAsync(ct);

        // Without open positions that take part in capacity planning, the header dates are left as
        // they are.
        if (structure?.Start == null && structure?.End == null)
        {
            return (null, null);
        }

        var order = await beasContext.WorkOrders.FirstOrDefaultAsync(w => w.DocEntry == docEntry, ct);
        if (order == null)
        {
            return (null, null);
        }

        order.StartDate = structure.Start;
        order.EndDate = structure.End;

        await beasContext.SaveChangesAsync(ct);
        return (structure.Start, structure.End);
    }

    private async Task<int> CalendarWeekAsync(DateTime date, CancellationToken ct)
    {
        var dateOnly = date.Date;
        var stored = await beasContext.FactoryCalendars.AsNoTracking()
            .Where(c => c.DateId == dateOnly)
            .Select(c => c.CalendarWeekId)
            .FirstOrDefaultAsync(ct);

        // A week stored in the factory calendar takes precedence. Only when none is stored is the
        // ISO week used.
        if (stored is > 0)
        {
            return (int) stored;
        }

        var isoWeek = System.Globalization.ISOWeek.GetWeekOfYear(dateOnly);
        // This is ISO year times 100 plus ISO week. For example, week 3 gives year*100+3, and the
        // ISO year can differ from the calendar year near the year boundary.
        return System.Globalization.ISOWeek.GetYear(dateOnly) * 100 + isoWeek;
    }

    /// <summary>
    /// Reads the buffer percentage of the order's priority from the database.
    /// </summary>
    private async Task<decimal> ReadTransitPercentAsync(string? priorityId, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(priorityId))
        {
            return 100m;
        }

        var percent = await beasContext.Priorities.AsNoTracking()
            .Where(p => p.PriorityId == priorityId)
            .Select(p => p.TransitionTimePercent)
            .FirstOrDefaultAsync(ct);

        // A missing priority and a stored 0 are both treated as 100 percent, meaning unchanged
        // transit time.
        return percent == 0 ? 100m : percent;
    }

    /// <summary>
    /// Reads whether the order's priority is flagged as an immediate order (ImmediateOrder = 'J').
    /// </summary>
    private async Task<bool> IsImmediateOrderAsync(string? priorityId, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(priorityId))
        {
            return false;
        }

        var flag = await beasContext.Priorities.AsNoTracking()
            .Where(p => p.PriorityId == priorityId)
            .Select(p => p.ImmediateOrder)
            .FirstOrDefaultAsync(ct);

        // The flag is compared trimmed and case-insensitively.
        return string.Equals(flag?.Trim(), "J", StringComparison.OrdinalIgnoreCase);
    }

    private static string PlanningNumber(int docEntry, int lineNumber, int posId)
    {
        // This builds a fixed 28-character key: 10 digits of document, 6 of line, 6 of operation,
        // and six trailing zeros. For example, 42/1/10 gives "0000000042000001000010000000". The
        // delivery node uses operation 0.
        return $"{docEntry.ToString().PadLeft(10, '0')}{lineNumber.ToString().PadLeft(6, '0')}{posId.ToString().PadLeft(6, '0')}000000";
    }
}
