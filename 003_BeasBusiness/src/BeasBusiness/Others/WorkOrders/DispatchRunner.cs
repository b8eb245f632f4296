/*
 * Backward-schedules a work order's positions, or one top position with everything nested under
 * it, and rewrites their live planning data. RunAsync first reads the positions and every routing,
 * then preloads calendars and opens a transaction if none is active. It then walks each top
 * position's tree through ScheduleTreeAsync, seeding each child at its parent's start. For each
 * position it deletes the old reservations, planning rows, links and pool entries, updates the
 * routing dates and adds new reservations, pool entries, planning rows and links. Planning rows
 * and links are buffered in instance lists and saved at the end, before the header dates are
 * aggregated. Nothing resets the instance fields, so the row counter, the carried reservation
 * type, the week cache and the buffers all belong to the runs made on one instance.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanning;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanningLink;
using BeasBusiness.Models.WorkOrder.WorkOrderPool;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.ResourceGroup;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Globalization;

namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Schedules fresh planning records for one work order (or just one position).
/// </summary>
internal sealed class DispatchRunner
{
    /// <summary>Infinite-recursion guard for malformed assembly trees.</summary>
    private const int MaxLevels = 20;

    /// <summary>Planning ID of the live plan, where all records belong.</summary>
    private const string LivePlanningId = "";

    /// <summary>ZVOPLEISTGS.ZVOREIHE for the delivery row.</summary>
    private const string DeliveryResourceLabel = "Delivery";

    /// <summary>ZVOPLEISTGS.ZVORESSOURCETYP, at the start of a run.</summary>
    private const string ReservationTypeResource = "A";

    /// <summary>ZVOPLPLANUNG.ZVORESSOURCETYP for an internal resource.</summary>
    private const string PlanningTypeResource = "R";

    /// <summary>ZVOPLPLANUNG.ZVORESSOURCETYP for an external operation.</summary>
    private const string PlanningTypeExternal = "F";

    /// <summary>ZVOPLPLANUNG.ZVORESSOURCETYP for the delivery row.</summary>
    private const string PlanningTypeDelivery = "L";

    private readonly BeasDbContext beasContext;
    private readonly DispatchPlanReader planReader;
    private readonly ResourceCalendarReader calendarReader;
    private readonly Microsoft.Extensions.Logging.ILogger logger;

    /// <summary>Record-number sequence within the whole run (starting at 1).</summary>
    private int rowNumber = 1;

    /// <summary>
    /// Resource type of a reservation without capacity slices: empty at
    /// first, "E" once an operation has reserved capacity during the run.
    /// </summary>
    private string carriedReservationType = "";

    /// <summary>
    /// Only planning rows and links are buffered here until the end of the run. Reservations and
    /// pool entries go straight into the context and are saved by the next SaveChangesAsync, which
    /// happens in AggregatePositionAsync.
    /// </summary>
    private readonly List<WorkOrderPlanningDB> planningRows = new();
    private readonly List<WorkOrderPlanningLinkDB> planningLinks = new();
    /// <summary>
    /// Cache for CalendarWeekAsync, keyed by the date part only. A week read once is reused for
    /// every later slice on the same day.
    /// </summary>
    private readonly Dictionary<DateTime, int> calendarWeeks = new();

    /// <summary>
    /// Reported in the outcome. positionsScheduled counts each written position.
    /// operationsScheduled counts only operations whose routing row was found.
    /// </summary>
    private int positionsScheduled;
    private int operationsScheduled;

    public DispatchRunner(
        BeasDbContext beasContext,
        DispatchPlanReader planReader,
        ResourceCalendarReader calendarReader,
        Microsoft.Extensions.Logging.ILogger logger)
    {
        this.beasContext = beasContext;
        this.planReader = planReader;
        this.calendarReader = calendarReader;
        this.logger = logger;
    }

    /// <summary>Schedules the whole work order, from its delivery date, backwards.</summary>
    public Task<DispatchOutcome> RunAsync(
        int docEntry, string? priorityId, CancellationToken ct = default)
        => RunAsync(docEntry, priorityId, onlyLineNumber: null, ct);

    /// <summary>
    /// Schedules one position only: its whole assembly tree, from the work
    /// order's delivery date.
    /// </summary>
    public Task<DispatchOutcome> RunPositionAsync(
        int docEntry, int lineNumber, string? priorityId, CancellationToken ct = default)
        => RunAsync(docEntry, priorityId, onlyLineNumber: lineNumber, ct);

    /// <summary>
    /// Order of steps: refuse early, read all positions and routings, preload calendars, delete,
    /// schedule, save the buffered rows, then aggregate the header. The transaction is committed
    /// only after all of these.
    /// </summary>
    private async Task<DispatchOutcome> RunAsync(
        int docEntry, string? priorityId, int? onlyLineNumber, CancellationToken ct)
    {
        // This check runs before anything is read or deleted, so the refusal changes nothing.
        if (await planReader.UsesLeadTimeMethodAsync(ct))
            return Refuse(DispatchRefusal.LeadTimeMethod,
                "the company calculates dates from the item's lead time (calcstdmtd = 1)");

        List<DispatchPosition> positions = await planReader.ReadPositionsAsync(docEntry, ct);
        if (positions.Count == 0)
        {
            logger.LogInformation("Dispatch {DocEntry}: no positions to schedule.", docEntry);
            // An order with no positions counts as success. It has zero counts and no dates, and
            // nothing is deleted.
            return new DispatchOutcome(DispatchRefusal.None, null, null, null, 0, 0);
        }

        // Tops are the level-0 positions, or only the requested line. If the requested line is not
        // level 0, tops is empty, CollectTrees returns nothing and the run succeeds without
        // scheduling anything.
        List<DispatchPosition> tops = positions.Where(p => p.Level == 0
            && (onlyLineNumber is null || p.LineNumber == onlyLineNumber)).ToList();
        // A full run reads routings for every position, even ones not reachable from a top. A
        // single-position run keeps only the tree collected under that top.
        List<DispatchPosition> scheduled = onlyLineNumber is null
            ? positions : CollectTrees(tops, positions);

        // Read all routings before deleting anything, so a refusal never
        // leaves a work order half deleted.
        Dictionary<int, IReadOnlyList<DispatchOperation>> routings = new();
        // The first position whose routing is refused ends the run at once. No delete has run yet
        // at this point.
        foreach (DispatchPosition position in scheduled)
        {
            DispatchOperationSet operationSet = await planReader.ReadOperationsAsync(docEntry, position, ct);
            if (operationSet.Refusal != DispatchRefusal.None)
            {
                logger.LogInformation("Dispatch {DocEntry} refused: {Detail}", docEntry, operationSet.RefusalDetail);
                return Refuse(operationSet.Refusal, operationSet.RefusalDetail);
            }
            routings[position.LineNumber] = operationSet.Operations;
        }

        // The transit percentage scales every operation's transit days in WithTransitPercent. The
        // immediate-order flag changes how pool IDs are chosen.
        var transitPercent = await ReadTransitPercentAsync(priorityId, ct);
        var immediateOrder = await IsImmediateOrderAsync(priorityId, ct);

        // These are the distinct, non-blank calendar resources named by any operation. Each is
        // preloaded once, so BackwardScheduler can query calendarReader.GetDay without further
        // reads.
        List<string> calendarResources = routings.Values.SelectMany(operations => operations)
            .SelectMany(operation => operation.Scheduling.CalendarResources)
            .Where(resource => !string.IsNullOrWhiteSpace(resource)).Distinct().ToList();
        if (scheduled.Count > 0)
        {
            // This is the latest delivery date among the scheduled positions. The preload window
            // runs from 730 days before it up to it.
            DateTime deepest = scheduled.Max(p => p.DeliveryDate).Date;
            await calendarReader.PreloadAsync(calendarResources, deepest.AddDays(-730), deepest, ct);
        }

        // Deletes and writes of the run are committed together, so a refusal leaves the order as it was.
        await using var transaction = beasContext.Database.CurrentTransaction is null
            ? await beasContext.Database.BeginTransactionAsync(ct) : null;

        // Only a full run deletes all of the order's live links up front. Per-position rows are
        // deleted in ClearPositionPlanAsync as each position is reached.
        if (onlyLineNumber is null)
            await beasContext.WorkOrderPlanningLinks.Where(l => l.DocEntry == docEntry && l.PlanningId == LivePlanningId).ExecuteDeleteAsync(ct);

        // Each top tree is scheduled independently from its own delivery date.
        foreach (DispatchPosition position in tops)
        {
            // Any delivery date becomes 23:59 of that day, the latest minute from which the
            // backward scheduling can start.
            DateTime seed = position.DeliveryDate.Date.AddMinutes(1439);
            var status = await ScheduleTreeAsync(docEntry, position, positions, routings, seed,
                parentStructure: string.Empty, level: 0,
                position.ItemCode, position.Quantity, transitPercent, immediateOrder, ct);
            // On refusal, an owned transaction is disposed without commit, which rolls back the
            // earlier deletes and saves. When a caller's transaction is active, transaction is
            // null and that rollback is left to the caller.
            if (status != DispatchRefusal.None)
                return Refuse(status, $"position {position.LineNumber} does not fit in the working time available");

            // The last operation is the one with the highest SortId, with ties going to the lowest
            // PosId. An empty routing gives null, so no link to the delivery row is added.
            int? lastOperationPosId = routings[position.LineNumber]
                .OrderByDescending(o => o.Scheduling.SortId).ThenBy(o => o.PosId)
                .Select(o => (int?)o.PosId).FirstOrDefault();
            AddDeliveryRow(docEntry, position, lastOperationPosId);
        }

        // Up to here the buffered rows were kept out of the context, so the per-position
        // SaveChangesAsync calls never wrote them.
        beasContext.WorkOrderPlannings.AddRange(planningRows);
        beasContext.WorkOrderPlanningLinks.AddRange(planningLinks);
        await beasContext.SaveChangesAsync(ct);

        // The header is aggregated after the save, because it reads the position dates from the
        // database.
        var (earliest, latest) = await AggregateHeaderAsync(docEntry, ct);
        if (transaction is not null) await transaction.CommitAsync(ct);
        return new DispatchOutcome(DispatchRefusal.None, null, earliest, latest, positionsScheduled, operationsScheduled);
    }

    /// <summary>
    /// A refusal carries zero counts and no dates.
    /// </summary>
    private static DispatchOutcome Refuse(DispatchRefusal refusal, string? detail)
        => new(refusal, detail, null, null, 0, 0);

    /// <summary>
    /// One position, plus everything nested under it, found by walking the
    /// parent link over the top position(s).
    /// </summary>
    private static List<DispatchPosition> CollectTrees(
        List<DispatchPosition> tops, List<DispatchPosition> allPositions)
    {
        // The set starts with the tops. Each pass adds every position whose parent is already in
        // the set.
        var lineNumbers = new HashSet<int>(tops.Select(p => p.LineNumber));
        // With no tops, no pass runs and the result is empty.
        bool grew = lineNumbers.Count > 0;
        // Passes repeat until one adds nothing, or MaxLevels passes have run. With tops {1}, where
        // 2 has parent 1 and 3 has parent 2, all three are in the set after at most two growing
        // passes, and a further pass ends the loop.
        for (int level = 0; grew && level < MaxLevels; level++)
        {
            grew = false;
            foreach (DispatchPosition position in allPositions)
                if (lineNumbers.Contains(position.ParentLineNumber) && lineNumbers.Add(position.LineNumber))
                    grew = true;
        }
        // The result keeps the order of allPositions, not tree order.
        return allPositions.Where(p => lineNumbers.Contains(p.LineNumber)).ToList();
    }

    /// <summary>
    /// Schedules one position and, once its start date is known, every
    /// position nested under it, recursively. Returns the first refusal
    /// the moment one of them does not fit.
    /// </summary>
    private async Task<DispatchRefusal> ScheduleTreeAsync(
        int docEntry,
        DispatchPosition position,
        List<DispatchPosition> allPositions,
        Dictionary<int, IReadOnlyList<DispatchOperation>> routings,
        DateTime seed,
        string parentStructure,
        int level,
        string topItemCode,
        decimal topQuantity,
        decimal transitPercent,
        bool immediateOrder,
        CancellationToken ct)
    {
        // Nesting beyond MaxLevels is only logged. The deeper positions are skipped and the branch
        // still counts as success.
        if (level >= MaxLevels)
        {
            logger.LogWarning(
                "Dispatch {DocEntry}: assembly nesting deeper than {Max} levels, stopping.",
                docEntry, MaxLevels);
            return DispatchRefusal.None;
        }

        string structureInfo = $"{docEntry}.{(parentStructure.Length == 0
            ? $"{position.LineNumber}.{position.LineNumber}."
            : $"{parentStructure}{position.LineNumber}.")}";

        // The old plan is removed before scheduling, so a position that then does not fit keeps
        // nothing until the transaction rolls back.
        await ClearPositionPlanAsync(docEntry, position.LineNumber, ct);

        IReadOnlyList<DispatchOperation> operations = routings[position.LineNumber];
        // The transit-adjusted operations and the preloaded calendar are passed to
        // BackwardScheduler, which works backwards from seed.
        SchedulingResult result = BackwardScheduler.ScheduleFrom(
            seed,
            operations.Select(o => WithTransitPercent(o.Scheduling, transitPercent)).ToList(),
            calendarReader.GetDay);
        // Positions written before this one stay written inside the transaction. The caller's
        // rollback is what undoes them.
        if (!result.Scheduled)
        {
            logger.LogWarning("Dispatch {DocEntry}/{LineNumber}: {Refusal}",
                docEntry, position.LineNumber, result.Refusal);
            return DispatchRefusal.DoesNotFit;
        }

        await WritePositionPlanAsync(docEntry, position, operations, result, structureInfo,
            seed, topItemCode, topQuantity, immediateOrder, ct);

        // The children must be ready when the position starts.
        DateTime earliestStart = result.Operations.Count == 0 ? seed
            : result.Operations.Min(o => o.TotalStartDate);

        // Children are found by parent line and handled in allPositions order. Each child must end
        // before the work that needs it starts.
        foreach (DispatchPosition child in allPositions.Where(p => p.ParentLineNumber == position.LineNumber))
        {
            DateTime childSeed = earliestStart;
            // A child tied to one parent operation is seeded at that operation's StartDate.
            // Without a positive ID or a match, it falls back to the earliest total start of the
            // whole position.
            if (child.ParentOperationId > 0)
            {
                ScheduledOperation? parent = result.Operations.FirstOrDefault(o => o.PosId == child.ParentOperationId);
                if (parent is not null) childSeed = parent.StartDate;
            }
            DispatchRefusal status = await ScheduleTreeAsync(
                docEntry, child, allPositions, routings, childSeed,
                parentStructure: $"{parentStructure}{position.LineNumber}.", level + 1,
                topItemCode, topQuantity, transitPercent, immediateOrder, ct);
            // The first refused child stops its remaining siblings and is passed up unchanged.
            if (status != DispatchRefusal.None) return status;
        }

        // This runs after all children are done. It also saves the routing updates, reservations
        // and pool entries added for this position and for its subtree.
        await AggregatePositionAsync(docEntry, position.LineNumber, seed, isTopLevel: level == 0, ct);
        return DispatchRefusal.None;
    }

    private static SchedulingOperation WithTransitPercent(
        SchedulingOperation operation, decimal percent)
    {
        // 100 returns the operation unchanged. At 50, for example, 4 transit days become 2.
        if (percent == 100m) return operation;

        decimal transitDays = operation.TransitDays * percent / 100m;
        return operation with { TransitDays = transitDays };
    }

    // MARK: - Writing the result

    /// <summary>All live planning records of one position.</summary>
    private async Task ClearPositionPlanAsync(int docEntry, int lineNumber, CancellationToken ct)
    {
        // ExecuteDeleteAsync runs at once against the database and bypasses the change tracker.
        // The Type filter matches the Type that NewReservation writes.
        await beasContext.ResourceAllocations
            .Where(r => r.DocumentId == docEntry && r.DocumentPositionId == lineNumber && r.Type == string.Empty)
            .ExecuteDeleteAsync(ct);
        await beasContext.WorkOrderPlannings
            .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber && p.PlanningId == LivePlanningId)
            .ExecuteDeleteAsync(ct);
        await beasContext.WorkOrderPlanningLinks
            .Where(l => l.DocEntry == docEntry && l.LineNumber == lineNumber && l.PlanningId == LivePlanningId)
            .ExecuteDeleteAsync(ct);
        // Pool entries are deleted for the whole position, whatever their pool ID.
        await beasContext.WorkOrderPools
            .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber)
            .ExecuteDeleteAsync(ct);
    }

    private async Task WritePositionPlanAsync(
        int docEntry,
        DispatchPosition position,
        IReadOnlyList<DispatchOperation> operations,
        SchedulingResult result,
        string structureInfo,
        DateTime seed,
        string topItemCode,
        decimal topQuantity,
        bool immediateOrder,
        CancellationToken ct)
    {
        // ToDictionary throws if two operations share a PosId.
        var byPosId = operations.ToDictionary(o => o.PosId);

        // The order for the availability check: from the last operation
        // back to the first.
        var processingOrder = operations.OrderByDescending(o => o.Scheduling.SortId)
            .ThenBy(o => o.PosId).ToList();

        // Each planning row is linked to the row written just before it, in the order the
        // scheduler returned the operations. The first row gets no link.
        string? previousNumber = null;
        foreach (ScheduledOperation scheduled in result.Operations)
        {
            DispatchOperation operation = byPosId[scheduled.PosId];

            // The routing is loaded tracked, so the date changes below are saved by the next
            // SaveChangesAsync. An operation without a routing row gets no reservation, pool entry
            // or planning row, and is not counted.
            WorkOrderRoutingDB? routing = await beasContext.WorkOrderRoutings
                .FirstOrDefaultAsync(a => a.DocEntry == docEntry
                    && a.LineNumber == position.LineNumber && a.PosId == scheduled.PosId, ct);
            if (routing is not null)
            {
                routing.TotalStartDate = scheduled.TotalStartDate;
                routing.StartDate = scheduled.StartDate;
                routing.EndDate = scheduled.EndDate;
                routing.TotalEndDate = scheduled.TotalEndDate;
                routing.WaitStartDate = scheduled.WaitStartDate;
                routing.WaitEndDate = scheduled.WaitEndDate;
                routing.TransferStartDate = scheduled.TransferStartDate;
                routing.TransferEndDate = scheduled.TransferEndDate;
                // The routing and its planning row share the same run-wide row number.
                routing.RowNumber = rowNumber;
                routing.DateOverlap = 0;
                routing.StructureInfo = structureInfo;

                await AddReservationAsync(docEntry, position, operation, scheduled, topItemCode, topQuantity, ct);
                await AddPoolEntryAsync(docEntry, position, operation, scheduled, processingOrder, immediateOrder, ct);

                // This number identifies the row in the links: the one to the previous row, and,
                // for the last operation, the one in AddDeliveryRow.
                string number = PlanningNumber(docEntry, position.LineNumber, scheduled.PosId);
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
                    ResourceId = operation.Resource.TrimEnd(),
                    ResourceType = scheduled.External ? PlanningTypeExternal : PlanningTypeResource,
                    DateOverlap = 0,
                    TotalStartDate = scheduled.TotalStartDate,
                    StartDate = scheduled.StartDate,
                    EndDate = scheduled.EndDate,
                    TotalEndDate = scheduled.TotalEndDate,
                    DurationMinutes = scheduled.DurationMinutes,
                });
                if (previousNumber is not null)
                    planningLinks.Add(new WorkOrderPlanningLinkDB
                    {
                        PlanningId = LivePlanningId,
                        FromNumber = number,
                        ToNumber = previousNumber,
                        DocEntry = docEntry,
                        LineNumber = position.LineNumber,
                        LinkType = "R",
                    });

                previousNumber = number;
                // The counter keeps rising across positions and delivery rows for the whole run.
                rowNumber++;
                operationsScheduled++;
            }
        }

        // The position is counted even when none of its routing rows were found.
        positionsScheduled++;
    }

    // MARK: - Planning

    /// <summary>
    /// ZVOZ_VORGANGE_SCHREIBEN (resource group) / ZVOZRESSOURC_SCHREIBEN in
    /// REZ_RESSOURCEN_REZERVIEREN: one row per effectively reserved resource,
    /// including those within the group.
    /// </summary>
    private async Task AddReservationAsync(
        int docEntry,
        DispatchPosition position,
        DispatchOperation operation,
        ScheduledOperation scheduled,
        string topItemCode,
        decimal topQuantity,
        CancellationToken ct)
    {
        // With no slices, the single row has zero minutes and week 0. Its resource type is
        // carriedReservationType, which stays empty until some earlier operation in this run
        // reserved slices.
        if (scheduled.Reservations.Count == 0)
        {
            // No reservation slices: one row for the whole operation,
            // without any capacity.
            beasContext.ResourceAllocations.Add(NewReservation(docEntry, position,
                operation.Resource, scheduled.PosId, carriedReservationType,
                scheduled.StartDate, scheduled.EndDate, 0, 0, string.Empty,
                topItemCode, topQuantity));
            return;
        }

        // Each slice writes one row per effective parallel resource and then one row for the
        // operation's own resource with the full minutes. For example, a 90-minute slice with a
        // 50% share gives the parallel resource 45 minutes.
        foreach (ReservationSlice slice in scheduled.Reservations)
        {
            // The week comes from the slice's start date only, even if the slice crosses midnight.
            int calendarWeek = await CalendarWeekAsync(slice.Start, ct);
            foreach (ParallelResource parallel in operation.Scheduling.EffectiveParallelResources)
            {
                beasContext.ResourceAllocations.Add(NewReservation(
                    docEntry, position, parallel.Code, scheduled.PosId, parallel.Type,
                    slice.Start, slice.End, calendarWeek,
                    SchedulingTime.RoundToMinutes(slice.Minutes / 100m * parallel.SharePercent),
                    parallel.Group ?? string.Empty,
                    topItemCode, topQuantity));
            }
            beasContext.ResourceAllocations.Add(NewReservation(
                docEntry, position, operation.Resource, scheduled.PosId, ReservationTypeResource,
                slice.Start, slice.End, calendarWeek, slice.Minutes,
                operation.ResourceGroup ?? string.Empty,
                topItemCode, topQuantity));
        }
        // From here on, every operation without slices in this run, including those of later
        // positions, is written with "E".
        carriedReservationType = "E";
    }

    /// <summary>
    /// The document fields hold the work order and position, while DocEntry and LineNumber stay 0.
    /// ItemCode and OriginatorQuantity come from the top position, and the assembly fields come
    /// from the scheduled position itself.
    /// </summary>
    private static ResourceAllocationDB NewReservation(
        int docEntry, DispatchPosition position, string resource, int posId,
        string reservationType, DateTime start, DateTime end,
        int calendarWeek, int minutes, string group,
        string topItemCode, decimal topQuantity)
        => new()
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
            Group = group,
        };

    private async Task AddPoolEntryAsync(
        int docEntry, DispatchPosition position, DispatchOperation operation,
        ScheduledOperation scheduled,
        List<DispatchOperation> processingOrder, bool immediateOrder,
        CancellationToken ct)
    {
        // The pool entries added in this position are not saved until AggregatePositionAsync runs.
        // So the AsNoTracking queries in ResolvePoolIdAsync only see rows already in the database.
        bool available = await IsAvailableAsync(docEntry, position.LineNumber, operation, processingOrder, ct);
        string availableFlag = available ? "J" : "N";
        int poolId = await ResolvePoolIdAsync(operation, availableFlag, immediateOrder, ct);

        // TimeHours is the scheduled duration in hours, so 90 minutes gives 1.5.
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
            Available = availableFlag,
            TimeHours = scheduled.DurationMinutes / 60m,
        });
    }

    /// <summary>ZVOZRESSOURCEN_VERFUEGBAR.</summary>
    private async Task<bool> IsAvailableAsync(
        int docEntry,
        int lineNumber,
        DispatchOperation operation,
        List<DispatchOperation> processingOrder,
        CancellationToken ct)
    {
        // processingOrder runs from the last operation to the first, so the entries after
        // startPosition are the earlier operations. With SortIds 10, 20 and 30, the operation at
        // 30 looks at 20 and then 10. An unknown operation, or the first one in the routing,
        // counts as available.
        int startPosition = processingOrder.FindIndex(o => o.PosId == operation.PosId);
        if (startPosition < 0 || startPosition == processingOrder.Count - 1) return true;

        foreach (DispatchOperation earlier in processingOrder.Skip(startPosition + 1))
        {
            // Operations that report no feedback are passed over, so only the nearest earlier one
            // that does decides the result.
            if (!earlier.ReportsFeedback) continue;
            // A closed predecessor makes the operation available without looking at bookings.
            if (earlier.Closed) return true;

            // Sums the good quantity of the predecessor's bookings that are not cancelled, with
            // missing quantities counted as 0. Any positive total means available.
            decimal goodQuantity = await beasContext.ProductionTimes
                .AsNoTracking()
                .Where(t => t.BelnrId == docEntry
                    && t.BelposId == lineNumber
                    && t.PosId == earlier.PosId
                    && (t.Cancel == null || t.Cancel == 0))
                .SumAsync(t => t.MengeGut ?? 0, ct);
            return goodQuantity > 0;
        }
        // If no earlier operation reports feedback, the operation is available.
        return true;
    }

    /// <summary>One operation's POOL-ID.</summary>
    private async Task<int> ResolvePoolIdAsync(
        DispatchOperation operation, string available, bool immediateOrder, CancellationToken ct)
    {
        if (immediateOrder)
        {
            // Immediate orders go into the lowest positive pool already used on the resource, or
            // pool 1 when there is none, whatever their availability.
            int? lowestPoolId = await beasContext.WorkOrderPools
                .AsNoTracking()
                .Where(p => p.ResourceId == operation.Resource && p.PoolId > 0)
                .MinAsync(p => (int?)p.PoolId, ct);
            return lowestPoolId is null or 0 ? 1 : lowestPoolId.Value;
        }

        // Unavailable operations go to pool 0, which the pool lookup below excludes.
        if (available == "N") return 0;
        // A limit of 0 means no pool splitting, so pool 1 is used.
        if (operation.PoolLimit == 0) return 1;

        // Every non-zero pool ID of the resource, across all work orders, is read. The highest one
        // is the pool currently being filled.
        List<int> poolIds = await beasContext.WorkOrderPools
            .AsNoTracking()
            .Where(p => p.ResourceId == operation.Resource && p.PoolId != 0)
            .Select(p => p.PoolId)
            .ToListAsync(ct);
        // While the resource has no numbered pool yet, pool 1 is used.
        if (poolIds.Count == 0) return 1;
        int highest = poolIds.Max();

        decimal hoursInLastPool = await beasContext.WorkOrderPools
            .AsNoTracking()
            .Where(p => p.ResourceId == operation.Resource && p.PoolId == highest)
            .SumAsync(p => p.TimeHours ?? 0, ct);
        // With a 40-hour limit, a highest pool 3 holding 40 hours gives 4. If it holds 39.5 hours
        // it gives 3, even if this operation pushes it past the limit.
        return hoursInLastPool >= operation.PoolLimit ? highest + 1 : highest;
    }

    /// <summary>
    /// One delivery row per top position, at the end of its delivery date.
    /// </summary>
    private void AddDeliveryRow(int docEntry, DispatchPosition position, int? lastOperationPosId)
    {
        // This is the same 23:59 as the seed in RunAsync, so the delivery row sits at the
        // scheduling start point.
        DateTime date = position.DeliveryDate.Date.AddMinutes(1439);
        // PosId 0 keeps the delivery row's number apart from the numbers of the position's
        // operations.
        string number = PlanningNumber(docEntry, position.LineNumber, 0);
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
            TotalStartDate = date,
            StartDate = date,
            EndDate = date,
            TotalEndDate = date,
        });
        // The link runs from the last operation's number to the delivery row.
        if (lastOperationPosId is not null)
            planningLinks.Add(new WorkOrderPlanningLinkDB
            {
                PlanningId = LivePlanningId,
                FromNumber = PlanningNumber(docEntry, position.LineNumber, lastOperationPosId.Value),
                ToNumber = number,
                DocEntry = docEntry,
                LineNumber = position.LineNumber,
                LinkType = "R",
            });
        rowNumber++;
    }

    // MARK: - Write helpers

    /// <summary>ZPRC_WORKORDERPOSITION_SETZE_DATUM.</summary>
    private async Task AggregatePositionAsync(
        int docEntry, int lineNumber, DateTime fallback, bool isTopLevel, CancellationToken ct)
    {
        // The routing dates written so far must be in the database first.
        await beasContext.SaveChangesAsync(ct);

        // Grouping by a constant gives one aggregate row. The start is the earliest StartDate and
        // the end the latest TotalEndDate of the open routings not marked "N". With no such
        // routings the result is null and both dates fall back to the seed.
        var dates = await beasContext.WorkOrderRoutings
            .AsNoTracking()
            .Where(a => a.DocEntry == docEntry && a.LineNumber == lineNumber && !a.Closed
                && (a.Active == null || a.Active != "N"))
            .GroupBy(a => 1)
            .Select(g => new { Start = g.Min(a => a.StartDate), End = g.Max(a => a.TotalEndDate) })
            .FirstOrDefaultAsync(ct);

        var position = await beasContext.WorkOrdersPositions
            .FirstOrDefaultAsync(p => p.DocEntry == docEntry && p.LineNumber == lineNumber, ct);
        // A missing position row is left as it is, but the earlier save has already stored the
        // routing data.
        if (position is null) return;

        position.StartDate = dates?.Start ?? fallback;
        position.EndDate = dates?.End ?? fallback;
        // Only top positions also copy the start into StartStructureDate and mark the start date
        // as not fixed.
        if (isTopLevel)
        {
            position.StartStructureDate = position.StartDate;
            position.StartDateFixed = "N";
        }
        await beasContext.SaveChangesAsync(ct);
    }

    /// <summary>ZPRC_WORKORDER_SETZE_VON_BIS_DATUM.</summary>
    private async Task<(DateTime? earliest, DateTime? latest)> AggregateHeaderAsync(int docEntry, CancellationToken ct)
    {
        // Only open positions with StartCapacityPlanning set to 1 count, across the whole work
        // order, including positions this run did not schedule.
        var dates = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(p => p.DocEntry == docEntry && !p.Closed && p.StartCapacityPlanning == 1)
            .GroupBy(p => 1)
            .Select(g => new { Start = g.Min(p => p.StartDate), End = g.Max(p => p.EndDate) })
            .FirstOrDefaultAsync(ct);
        // With no matching positions, or no dates among them, the header is left alone and the
        // outcome carries no dates.
        if (dates is null || dates.Start is null && dates.End is null) return (null, null);

        WorkOrderDB? workOrder = await beasContext.WorkOrders.FirstOrDefaultAsync(w => w.DocEntry == docEntry, ct);
        if (workOrder is null) return (null, null);

        workOrder.StartDate = dates.Start;
        workOrder.EndDate = dates.End;
        await beasContext.SaveChangesAsync(ct);

        return (dates.Start, dates.End);
    }

    // MARK: - Calendar weeks, priorities

    /// <summary>RB 13.51, conversion_zvowoche_bestimmen.</summary>
    private async Task<int> CalendarWeekAsync(DateTime date, CancellationToken ct)
    {
        DateTime dateOnly = date.Date;
        // Only the date part is the key, so all slices starting on one day share a single lookup.
        if (calendarWeeks.TryGetValue(dateOnly, out int cached)) return cached;

        int week = await ReadCalendarWeekAsync(dateOnly, ct);
        calendarWeeks[dateOnly] = week;
        return week;
    }

    /// <summary>RB 13.49, conversion_Kalenderwoche_bestimmen.</summary>
    private async Task<int> ReadCalendarWeekAsync(DateTime dateOnly, CancellationToken ct)
    {
        decimal? storedWeek = await beasContext.FactoryCalendars
            .AsNoTracking()
            .Where(calendar => calendar.DateId == dateOnly)
            .Select(calendar => calendar.CalendarWeekId)
            .FirstOrDefaultAsync(ct);
        // A positive week stored in the factory calendar wins. A missing or non-positive one falls
        // back to the ISO week.
        if (storedWeek is > 0) return (int)storedWeek.Value;

        int isoWeek = ISOWeek.GetWeekOfYear(dateOnly);
        // The ISO year is used, not the calendar year. A day in ISO week 53 of 2020 gives 202053
        // even when it falls in January of the next year.
        return ISOWeek.GetYear(dateOnly) * 100 + isoWeek;
    }

    /// <summary>AHWZT, transition time percentage; 100 when the priority has none.</summary>
    private async Task<decimal> ReadTransitPercentAsync(string? priorityId, CancellationToken ct)
    {
        // No priority means the transit days are used in full.
        if (string.IsNullOrWhiteSpace(priorityId)) return 100m;
        decimal percent = await beasContext.Priorities.AsNoTracking()
            .Where(p => p.PriorityId == priorityId)
            .Select(p => p.TransitionTimePercent)
            .FirstOrDefaultAsync(ct);
        // An unknown priority reads as 0 and is treated as 100, as is a stored 0.
        return percent == 0 ? 100m : percent;
    }

    /// <summary>ZVOZ_PRIO_WERTE, AUFTRAGSPRIO = 'J' marks an immediate order.</summary>
    private async Task<bool> IsImmediateOrderAsync(string? priorityId, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(priorityId)) return false;
        string? flag = await beasContext.Priorities.AsNoTracking()
            .Where(p => p.PriorityId == priorityId)
            .Select(p => p.ImmediateOrder)
            .FirstOrDefaultAsync(ct);
        // The flag is compared after trimming and ignoring case, so " j " also marks an immediate
        // order.
        return string.Equals(flag?.Trim(), "J", StringComparison.OrdinalIgnoreCase);
    }

    // MARK: - Planning numbers: ZVOZ_PLANSATZ_NUMMER

    private static string PlanningNumber(int docEntry, int lineNumber, int posId)
        => docEntry.ToString().PadLeft(10, '0')
         + lineNumber.ToString().PadLeft(6, '0')
         + posId.ToString().PadLeft(6, '0')
         + 0.ToString().PadLeft(6, '0');
}
