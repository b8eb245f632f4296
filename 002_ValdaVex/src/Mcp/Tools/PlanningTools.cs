/*
 * Exposes four read-only planning tools: resource load against calendar capacity over a date
 * range, material shortages from the requirements calculation, open work orders past their
 * delivery date with the likely reasons, and the progress of one work order against its plan. Each
 * tool passes its body, the tool name and a logger to McpToolExecutor.ExecuteJsonAsync, builds
 * IQueryable filters and per-key aggregates on the injected repositories, and awaits its queries
 * one after another. The loaded rows then go to public static helpers (CombineLoad, BuildDays,
 * ToLateRow, BuildProgress) that do no I/O and take today as a parameter where they need it. The
 * class holds only constants, so calls share no mutable state and need no order.
 */
using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.MaterialRequirement;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Planning and production monitoring: resource load, material shortages, late
/// work orders, progress against plan. Capacity comes from the resource calendar,
/// load from the resource allocations and shortages from the material requirements
/// calculation.
/// </summary>
[McpServerToolType]
public sealed class PlanningTools
{
    /// <summary>
    /// A range spanning more days than this is rejected.
    /// </summary>
    public const int MaxLoadRangeDays = 92;

    /// <summary>
    /// Utilisation above this is reported as overloaded.
    /// </summary>
    public static readonly decimal DefaultOverloadThreshold = 0.9m;

    // The allocation type counted as load, the calendar type of group rows
    // (left out of capacity) and the operation's active flag.
    private const string ResourceAllocationType = "A";
    private const string GroupCalendarType = "G";
    private const string ActiveOperation = "J";

    /// <summary>
    /// Resolves the range to an exclusive upper bound, narrows calendar and allocation queries the
    /// same way, and aggregates each per resource code in the database. CombineLoad joins the two
    /// sets in memory. Because the onlyOverloaded filter runs before paging, TotalCount and
    /// NextSkip count only the rows that pass it.
    /// </summary>
    [McpServerTool(Name = "resource_load_overview", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description(
        "Planned load versus available capacity per resource over a date range (default: the next 7 days). " +
        "Capacity comes from the resource calendar, load from the scheduled work order operations. " +
        "Most utilised resources first. Pass resourceId to also get the day-by-day breakdown.")]
    [RequirePermission("resources", AccessLevel.Read)]
    public static Task<CallToolResult> ResourceLoadOverviewAsync(
        IResourceCalendarsRepository resourceCalendars,
        IResourceAllocationsRepository resourceAllocations,
        ILogger<PlanningTools> logger,
        [Description("Exact resource code. Adds a per-day breakdown.")] string? resourceId = null,
        [Description("Exact resource group code.")] string? groupId = null,
        [Description("First day of the range (ISO 8601 date, default today).")] DateTime? dateFrom = null,
        [Description("Last day of the range (ISO 8601 date, inclusive, default dateFrom + 6 days, at most 92 days).")] DateTime? dateTo = null,
        [Description("true = only resources whose utilisation exceeds the overload threshold.")] bool? onlyOverloaded = null,
        [Description("Utilisation above which a resource counts as overloaded (default 0.9 = 90%).")] decimal? overloadThreshold = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "resource_load_overview", async () =>
        {
            // With no dates, from is today and before is seven days later, so the range covers
            // today plus six days. A reversed or overlong range throws here, before any query
            // runs.
            var (from, before) = ResolveRange(dateFrom, dateTo);
            // A missing, zero or negative threshold falls back to 0.9; any positive value is taken
            // as given, so 1.2 reports a resource as overloaded only above 120% utilisation.
            var threshold = overloadThreshold.HasValue && overloadThreshold.Value > 0m ? overloadThreshold.Value : DefaultOverloadThreshold;

            // Capacity: the resource calendar without the group calendar rows.
            var inRange = resourceCalendars.Get().Where(x =>
                x.ResourceType != GroupCalendarType && x.Date >= from && x.Date < before);

            // Load: allocations of the counted type that belong to a document and start in the range.
            var scheduled = resourceAllocations.Get().Where(x =>
                x.ResourceType == ResourceAllocationType && x.DocumentId != null && x.StartDate >= from && x.StartDate < before);

            // The code is compared case-insensitively by lowering both sides, so "cnc1" matches a
            // stored "CNC1". The same filter goes on both queries so that capacity and load
            // describe the same resource.
            if (!string.IsNullOrWhiteSpace(resourceId))
            {
                var resource = resourceId.Trim().ToLowerInvariant();
                inRange = inRange.Where(x => x.Resource.ToLower() == resource);
                scheduled = scheduled.Where(x => x.Resource != null && x.Resource.ToLower() == resource);
            }

            // The group filter is applied to capacity and load alike; rows with no group never
            // match once a groupId is given.
            if (!string.IsNullOrWhiteSpace(groupId))
            {
                var group = groupId.Trim().ToLowerInvariant();
                inRange = inRange.Where(x => x.Group != null && x.Group.ToLower() == group);
                scheduled = scheduled.Where(x => x.Group != null && x.Group.ToLower() == group);
            }

            // Each call yields one row per stored resource code; codes that differ only by case or
            // surrounding spaces stay separate here and are merged later by CombineLoad.
            var capacity = await CapacityByResource(inRange).ToListAsync(cancellationToken);
            var load = await LoadByResource(scheduled).ToListAsync(cancellationToken);

            // onlyOverloaded left null counts as false, so every combined row is kept unless true
            // is passed.
            var rows = CombineLoad(capacity, load, threshold)
                .Where(x => !onlyOverloaded.GetValueOrDefault() || x.Overloaded)
                .ToList();

            // The day-by-day breakdown is only read when a resource was asked for.
            IReadOnlyList<ResourceLoadDay>? days = null;
            // The breakdown reuses the already filtered queries, so its days add up to the same
            // capacity and load as the summary row for that resource.
            if (!string.IsNullOrEmpty(resourceId))
            {
                // Calendar rows are loaded raw rather than aggregated, because BuildDays groups
                // them by the date part itself.
                var dayCalendar = await inRange
                    .OrderBy(x => x.Date)
                    .ToListAsync(cancellationToken);

                // Allocations are loaded raw as well so that load can be bucketed by each
                // allocation's own start date.
                var dayAllocations = await scheduled.ToListAsync(cancellationToken);

                // BuildDays returns one entry for every day of the range, including days with
                // neither calendar nor allocation rows.
                days = BuildDays(dayCalendar, dayAllocations, from, before, threshold);
            }

            // Paging runs in memory over the combined, sorted rows, since merging codes by case
            // cannot be done before loading.
            var page = McpPaging.ToPage(rows, skip, limit);

            // The reported DateTo is the inclusive last day, one day before the exclusive bound
            // used in the queries.
            return new ResourceLoadOverview(from, before.AddDays(-1), threshold, page.Items, page.TotalCount, page.Skip, page.HasMore, page.NextSkip, days);
        });

    /// <summary>
    /// One material line of the requirements calculation, with what exists and what is
    /// already on order.
    /// </summary>
    public sealed record ShortageRow(
        int WorkOrderId,
        int PositionId,
        int BomLineId,
        string? ItemCode,
        string? ItemDescription,
        string? UnitOfMeasure,
        string? WarehouseCode,
        DateTime? RequiredDate,
        decimal RequiredQuantity,
        decimal BookedQuantity,
        decimal ReservedQuantity,
        decimal OpenQuantity,
        decimal AvailableStock,
        decimal MissingQuantity,
        decimal OnOrderQuantity,
        DateTime? PurchaseDeliveryDate,
        string Status);

    /// <summary>
    /// Paging is handed to the requirements repository as a 1-based page number, so skip is rounded
    /// down to a multiple of the page size. With limit 50 and skip 70, page 2 is read and Skip
    /// comes back as 50.
    /// </summary>
    [McpServerTool(Name = "work_order_shortages", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description(
        "Material shortages of work orders, from the Material Requirements calculation: open quantity versus available stock per BOM line, with purchase orders on the way. " +
        "Give a work order, or an operation start date range to scan several.")]
    [RequirePermission("material-requirements", AccessLevel.Read)]
    public static Task<CallToolResult> WorkOrderShortagesAsync(
        IMaterialRequirementRepository materialRequirements,
        ILogger<PlanningTools> logger,
        [Description("Work order DocEntry.")] int? docEntry = null,
        [Description("First operation start date from (ISO 8601 date, inclusive). Used when no docEntry is given.")] DateTime? startFrom = null,
        [Description("First operation start date to (ISO 8601 date, inclusive).")] DateTime? startTo = null,
        [Description("true (default) = only lines that are short; false = every open material line.")] bool? onlyShortage = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page. Rounded down to a multiple of limit.")] int? skip = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "work_order_shortages", async () =>
        {
            // At least one selector is required; a call with neither a work order nor a date bound
            // is refused before any query.
            if (!docEntry.HasValue && !startFrom.HasValue && !startTo.HasValue)
            {
                throw new McpException("Give docEntry, or startFrom/startTo to scan the work orders starting in that range.");
            }

            var pageSize = McpPaging.ClampLimit(limit);
            // A negative skip counts as 0. The integer division rounds down to a page boundary:
            // pageSize 50 and skip 120 give pageIndex 2.
            var pageIndex = Math.Max(skip ?? 0, 0) / pageSize;

            // A given docEntry wins over the dates, which are then sent as null. Otherwise only
            // the date part of each bound is passed. onlyShortage defaults to true.
            var request = new MaterialRequirementRequest
            {
                WorkOrderId = docEntry,
                DateFrom = docEntry.HasValue ? null : startFrom?.Date,
                DateTo = docEntry.HasValue ? null : startTo?.Date,
                OnlyShortage = onlyShortage.GetValueOrDefault(true),
                Page = pageIndex + 1,
                PageSize = pageSize
            };

            // The request is normalised before the repository sees it, as CountShortagesAsync also
            // does.
            request.Normalize();

            var result = await materialRequirements.LoadMaterialRequirementsAsync(request, cancellationToken);

            var rows = result.Results.Select(ToShortageRow).ToList();
            // The offset reported back is the page boundary, not the caller's skip. With offset
            // 50, 50 rows and TotalCount 130, consumed is 100, so HasMore is true and NextSkip is
            // 100.
            var offset = pageIndex * pageSize;
            var consumed = offset + rows.Count;
            var hasMore = consumed < result.TotalCount;

            // NextSkip is null when the page reaches the total, which tells the caller to stop.
            return new McpPage<ShortageRow>(rows, result.TotalCount, offset, hasMore, hasMore ? consumed : null);
        });

    /// <summary>
    /// An open work order past its delivery date, with why it has not finished.
    /// </summary>
    public sealed record LateWorkOrderRow(
        int DocEntry,
        string? ItemCode,
        string? CustomerId,
        string? CustomerName,
        DateTime? DeliveryDate,
        DateTime? StartDate,
        DateTime? EndDate,
        int DaysLate,
        string? Status,
        string? StatusId,
        string? StatusDescription,
        string? PriorityId,
        decimal? QuantityPlanned,
        decimal? QuantityMade,
        int OpenOperations,
        int? MaterialShortageLines,
        IReadOnlyList<string> Reasons);

    /// <summary>
    /// LateQuery selects and orders open overdue work orders and is paged in the database. Then
    /// three batched lookups, keyed by the DocEntry values of that page only, gather open
    /// operations, quantity totals and shortage counts, and ToLateRow builds each row with its
    /// reasons.
    /// </summary>
    [McpServerTool(Name = "work_orders_late", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description(
        "Open work orders whose delivery date has passed, most overdue first, each with the likely reasons: " +
        "NotStarted, ScheduledPastDelivery (planned end after the delivery date), MaterialShortage, Locked, EngineError.")]
    [RequirePermission("work-orders", AccessLevel.Read)]
    public static Task<CallToolResult> LateWorkOrdersAsync(
        IWorkOrdersRepository workOrders,
        IWorkOrderRoutingsRepository workOrderRoutings,
        IWorkOrderPositionsRepository workOrderPositions,
        IMaterialRequirementRepository materialRequirements,
        ILogger<PlanningTools> logger,
        [Description("Exact customer (business partner) card code.")] string? customerId = null,
        [Description("Exact main item code.")] string? itemCode = null,
        [Description("Only work orders with an operation on this resource code.")] string? resourceId = null,
        [Description("Exact priority code (PriorityId).")] string? priorityId = null,
        [Description("false = skip the material check (faster). Default true.")] bool? checkMaterials = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "work_orders_late", async () =>
        {
            // today is read once so the overdue filter and the DaysLate of every row use the same
            // day.
            var today = DateTime.Today;

            // Closed false asks the shared work order filter for open orders; LateQuery also
            // requires Closed == false.
            var filter = new WorkOrderTools.WorkOrderSearchFilter(
                ItemCode: itemCode, CustomerId: customerId, Closed: false, PriorityId: priorityId, ResourceId: resourceId);

            var query = LateQuery(workOrders.Get(), workOrderRoutings.Get(), filter, today);

            var page = await McpPaging.ToPageAsync(query, skip, limit, cancellationToken);

            // Only the current page's ids are passed on, so the lookups below stay bounded by the
            // page size.
            var ids = page.Items.Select(x => x.DocEntry).ToList();

            // One grouped count instead of fetching every open operation, and one position
            // aggregate for the quantities: neither re-reads a table per work order.
            var openOperations = await OpenOperationCounts(workOrderRoutings.Get(), ids)
                .ToDictionaryAsync(x => x.DocEntry, x => x.Count, cancellationToken);

            // Work orders without positions are absent from this dictionary, so their planned and
            // made quantities come out as null, not 0.
            var quantities = await PositionQuantityTotals(workOrderPositions.Get(), ids)
                .ToDictionaryAsync(x => x.DocEntry, cancellationToken);

            // Only an explicit false skips the check; null means check. An empty page also skips
            // the repository call.
            var shortages = checkMaterials == false || ids.Count == 0
                ? new Dictionary<int, int>()
                : await CountShortagesAsync(materialRequirements, ids, cancellationToken);

            // A work order with no open active operation gets 0. When materials were checked but
            // none are short it gets 0; when the check was skipped it gets null, so "not checked"
            // stays distinct from "no shortage".
            var rows = page.Items.Select(wo =>
                ToLateRow(
                    wo,
                    today,
                    openOperations.GetValueOrDefault(wo.DocEntry),
                    quantities.GetValueOrDefault(wo.DocEntry),
                    checkMaterials == false ? null : shortages.GetValueOrDefault(wo.DocEntry))).ToList();

            // Paging fields come straight from the database page, so they count all late work
            // orders matching the filter, not just the rows returned.
            return new McpPage<LateWorkOrderRow>(rows, page.TotalCount, page.Skip, page.HasMore, page.NextSkip);
        });

    /// <summary>
    /// The made quantity of one position against its plan, as a percentage.
    /// </summary>
    public sealed record PositionProgress(
        int LineNumber,
        string? ItemCode,
        string? ItemName,
        string? UnitOfMeasure,
        decimal? QuantityPlanned,
        decimal? QuantityMade,
        decimal? QuantityPercent,
        DateTime? StartDate,
        DateTime? EndDate,
        bool Closed);

    /// <summary>
    /// The booked versus planned time of one operation of the route.
    /// </summary>
    public sealed record OperationProgress(
        int LineNumber,
        int PosId,
        string? OperationCode,
        string? Description,
        string? ResourceId,
        decimal PlannedTime,
        decimal BookedTime,
        decimal? TimePercent,
        decimal? GoodQuantity,
        decimal? ScrapQuantity,
        DateTime? StartDate,
        DateTime? EndDate,
        bool Closed);

    /// <summary>
    /// Progress of a work order against its plan, position by position and operation
    /// by operation, with the percentage done of quantity and time.
    /// </summary>
    public sealed record WorkOrderProgress(
        int DocEntry,
        string? ItemCode,
        string? Status,
        DateTime? DeliveryDate,
        DateTime? StartDate,
        DateTime? EndDate,
        int? DaysLate,
        decimal QuantityPlanned,
        decimal QuantityMade,
        decimal? QuantityPercent,
        decimal PlannedTime,
        decimal BookedTime,
        decimal? TimePercent,
        int OperationsClosed,
        int OperationsTotal,
        IReadOnlyList<PositionProgress> Positions,
        IReadOnlyList<OperationProgress> Operations);

    /// <summary>
    /// Loads the work order by key and fails with an McpException if it does not exist. It then
    /// reads its positions and only its active operations, each ordered by line, and passes them
    /// with today to BuildProgress.
    /// </summary>
    [McpServerTool(Name = "work_order_progress", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description(
        "Progress of one work order against its plan: quantity made versus planned per position, " +
        "and booked versus planned time per operation (planned time computed like the work order's planned time, SollZeit).")]
    [RequirePermission("work-orders", AccessLevel.Read)]
    public static Task<CallToolResult> WorkOrderProgressAsync(
        IWorkOrdersRepository workOrders,
        IWorkOrderPositionsRepository workOrderPositions,
        IWorkOrderRoutingsRepository workOrderRoutings,
        ILogger<PlanningTools> logger,
        [Description("Work order DocEntry.")] int docEntry,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "work_order_progress", async () =>
        {
            var workOrder = await workOrders.GetByKeyAsync(docEntry)
                ?? throw new McpException($"Work order {docEntry} was not found.");

            var positions = await workOrderPositions.Get().Where(x => x.DocEntry == docEntry)
                .OrderBy(x => x.LineNumber).ToListAsync(cancellationToken);

            // Inactive operations are left out, so they count neither in OperationsTotal nor in
            // OperationsClosed.
            var operations = await workOrderRoutings.Get().Where(x => x.DocEntry == docEntry && x.Active == ActiveOperation)
                .OrderBy(x => x.LineNumber).ThenBy(x => x.PosId).ToListAsync(cancellationToken);

            // BuildProgress only computes, from the rows loaded above and the date passed in.
            return BuildProgress(workOrder, positions, operations, DateTime.Today);
        });

    /// <summary>
    /// The first day of the requested range and the day after its last day.
    /// </summary>
    public static (DateTime, DateTime) ResolveRange(DateTime? dateFrom, DateTime? dateTo)
    {
        // The time of day is dropped from both ends, so any time on a date selects that whole
        // date.
        var from = (dateFrom ?? DateTime.Today).Date;
        // The default end is six days after the start: a seven-day range counted inclusively.
        var to = (dateTo ?? from.AddDays(6)).Date;

        if (to < from)
        {
            throw new ArgumentException("dateTo is before dateFrom.");
        }

        // The span is measured from the first to the last inclusive day: from + 91 days passes (92
        // days counted), from + 92 days is rejected.
        if ((to - from).TotalDays >= MaxLoadRangeDays)
        {
            throw new ArgumentException($"The range may span at most {MaxLoadRangeDays} days.");
        }

        // The second value is the exclusive bound, the day after the last requested day, used as
        // "< before" in every query.
        return (from, to.AddDays(1));
    }

    /// <summary>
    /// What work_order_shortages reports of one requirement line.
    /// </summary>
    public static ShortageRow ToShortageRow(MaterialRequirementLineDto line)
    {
        // Closed or negative lines never report a shortage. Otherwise the missing quantity is the
        // open quantity not covered by stock, floored at zero: open 10 and stock 4 give 6, stock
        // 12 gives 0. Quantity on order is reported but not subtracted.
        var missing = line.IsClosed || line.IsNegative
            ? 0m
            : Math.Max(0m, line.OpenQuantity - line.TotalAvailableStock);

        // The status is reported as its text form.
        return new ShortageRow(
            line.WorkOrderId,
            line.WorkOrderPositionId,
            line.BomLineId,
            line.ItemCode,
            line.ItemDescription,
            line.UnitOfMeasure,
            line.WarehouseCode,
            line.RequiredDate,
            line.RequiredQuantity,
            line.BookedQuantity,
            line.ReservedQuantity,
            line.OpenQuantity,
            line.TotalAvailableStock,
            missing,
            line.OnOrderQuantity,
            line.PurchaseDeliveryDate,
            line.Status.ToString());
    }

    /// <summary>
    /// Gathers every reason that applies, each tested on its own, so a row may carry several
    /// reasons or none. The counts and quantities come from the batched lookups of
    /// LateWorkOrdersAsync.
    /// </summary>
    public static LateWorkOrderRow ToLateRow(
        WorkOrderDto wo,
        DateTime today,
        int openOperations,
        PositionTotals? quantities,
        int? shortageLines)
    {
        var reasons = new List<string>();

        // Not started means no work time booked and no receipts; null counts as zero for both.
        if (wo.Worktime.GetValueOrDefault() <= 0 && (wo.ReceiptCount ?? 0) <= 0)
        {
            reasons.Add("NotStarted");
        }

        // Only date parts are compared, so a planned end later on the delivery day itself is not
        // counted as scheduled past delivery.
        if (wo.EndDate.HasValue && wo.DeliveryDate.HasValue && wo.EndDate.Value.Date > wo.DeliveryDate.Value.Date)
        {
            reasons.Add("ScheduledPastDelivery");
        }

        // Both null (materials not checked) and 0 add no reason.
        if (shortageLines is > 0)
        {
            reasons.Add("MaterialShortage");
        }

        if (wo.Locked)
        {
            reasons.Add("Locked");
        }

        if (wo.FlagError)
        {
            reasons.Add("EngineError");
        }

        // Whole days between the delivery date and today: delivery three days ago gives 3. For
        // rows from LateQuery the delivery date is before today, so the value is at least 1;
        // without a delivery date it is 0.
        var daysLate = wo.DeliveryDate.HasValue ? (int)(today.Date - wo.DeliveryDate.Value.Date).TotalDays : 0;

        return new LateWorkOrderRow(
            wo.DocEntry,
            wo.Item,
            wo.CustomerId,
            wo.CustomerName,
            wo.DeliveryDate,
            wo.StartDate,
            wo.EndDate,
            daysLate,
            wo.Status,
            wo.StatusId,
            wo.StatusDescription,
            wo.PriorityId,
            quantities?.Planned,
            quantities?.Made,
            openOperations,
            shortageLines,
            reasons);
    }

    /// <summary>
    /// Everything work_order_progress reports, from the three already loaded rows.
    /// </summary>
    public static WorkOrderProgress BuildProgress(
        WorkOrderDto workOrder,
        IReadOnlyList<WorkOrderPositionDto> positions,
        IReadOnlyList<WorkOrderRoutingDto> operations,
        DateTime today)
    {
        // Operations find their position by line number here; ToDictionary throws if two positions
        // share a LineNumber.
        var positionByLine = positions.ToDictionary(x => x.LineNumber);

        // Each position's percentage is null when its planned quantity is null or zero, rather
        // than dividing by zero.
        var positionRows = positions.Select(p => new PositionProgress(
            p.LineNumber,
            p.ItemCode,
            p.ItemName,
            p.UnitOfMeasure,
            p.QuantityPlanned,
            p.QuantityMade,
            Percent(p.QuantityMade, p.QuantityPlanned),
            p.StartDate,
            p.EndDate,
            p.Closed)).ToList();

        // An operation's quantity is consumption plus waste of the position with the same line
        // number. Without a matching position the quantity is 0, leaving only setup time in the
        // planned time.
        var operationRows = operations.Select(op =>
        {
            var quantity = positionByLine.TryGetValue(op.LineNumber, out var p)
                ? p.QuantityConsumption.GetValueOrDefault() + p.QuantityWaste.GetValueOrDefault()
                : 0m;

            var plannedTime = PlannedOperationTime(op, quantity);

            // Booked time reports a missing WorkTime as 0; the percentage also treats it as 0 but
            // becomes null when planned time is 0.
            return new OperationProgress(
                op.LineNumber,
                op.PosId,
                op.OperationCode,
                op.Description,
                op.ResourceId,
                plannedTime,
                op.WorkTime.GetValueOrDefault(),
                Percent(op.WorkTime, plannedTime),
                op.GoodQuantity,
                op.ScrapQuantityActual,
                op.StartDate,
                op.EndDate,
                op.Closed);
        }).ToList();

        // Work order totals sum the positions with nulls as zero; the percentage is null when the
        // planned total is 0.
        var plannedQuantity = positions.Sum(x => x.QuantityPlanned.GetValueOrDefault());
        var madeQuantity = positions.Sum(x => x.QuantityMade.GetValueOrDefault());

        // Days late is set only for an open work order whose delivery date lies strictly before
        // today. Delivery due today, a closed order or no delivery date all give null, unlike
        // ToLateRow, which reports 0 without a delivery date.
        int? daysLate = !workOrder.Closed && workOrder.DeliveryDate.HasValue && workOrder.DeliveryDate.Value.Date < today.Date
            ? (int)(today.Date - workOrder.DeliveryDate.Value.Date).TotalDays
            : null;

        // Work order time totals use the order's own SollZeit and Worktime, not the sum of the
        // operation planned times computed above. The operation counts cover only the active
        // operations that were loaded.
        return new WorkOrderProgress(
            workOrder.DocEntry,
            workOrder.Item,
            workOrder.Status,
            workOrder.DeliveryDate,
            workOrder.StartDate,
            workOrder.EndDate,
            daysLate,
            plannedQuantity,
            madeQuantity,
            Percent(madeQuantity, plannedQuantity),
            workOrder.SollZeit,
            workOrder.Worktime.GetValueOrDefault(),
            Percent(workOrder.Worktime, workOrder.SollZeit),
            operations.Count(x => x.Closed),
            operations.Count,
            positionRows,
            operationRows);
    }

    /// <summary>
    /// The planned time of one operation, computed like the work order's planned time
    /// (SollZeit).
    /// </summary>
    public static decimal PlannedOperationTime(WorkOrderRoutingDto op, decimal quantity)
    {
        // A missing or zero utilisation or quantity per falls back to 1, so neither divisor below
        // can be zero.
        var utilization = op.Utilization is null or 0 ? 1m : op.Utilization.Value;
        var quantityPer = op.QuantityPer is null or 0 ? 1m : op.QuantityPer.Value;
        var timePerQuantity = (decimal)(op.TimePerQuantity ?? 1);

        // The per-unit time adds handling, run and teardown time, then scales it. Example: 1 + 4 +
        // 1 = 6; divided by utilisation 0.5 gives 12; times 2 operations gives 24; divided by
        // quantity per 4 gives 6; times timePerQuantity 1 gives 6.
        var runtime = ((op.HandlingTime ?? 0m) + (op.PlannedRunTime ?? 0m) + (op.TeardownTime ?? 0m))
            / utilization * (op.OperationCount ?? 1m) / quantityPer * timePerQuantity;

        // Setup is added once, not per unit: with the per-unit time 6 from above, quantity 10 and
        // setup 15, the planned time is 60 + 15 = 75.
        return quantity * runtime + (op.PlannedSetupTime ?? 0m) * timePerQuantity;
    }

    /// <summary>
    /// Days late first (most overdue first), then the work order number.
    /// </summary>
    public static IQueryable<WorkOrderDto> LateQuery(IQueryable<WorkOrderDto> workOrders, IQueryable<WorkOrderRoutingDto> routings, WorkOrderTools.WorkOrderSearchFilter filter, DateTime today) =>
        WorkOrderTools.Filter(workOrders, routings, filter)
            .Where(x => x.Closed == false && x.DeliveryDate != null && x.DeliveryDate < today)
            .OrderBy(x => x.DeliveryDate)
            .ThenBy(x => x.DocEntry);

    /// <summary>
    /// The number of open, active operations per work order, counted in the database.
    /// </summary>
    public static IQueryable<OperationCount> OpenOperationCounts(IQueryable<WorkOrderRoutingDto> routings, List<int> workOrderIds) =>
        routings.Where(r => workOrderIds.Contains(r.DocEntry) && r.Closed == false && r.Active == ActiveOperation)
            .GroupBy(r => r.DocEntry)
            .Select(g => new OperationCount(g.Key, g.Count()));

    /// <summary>
    /// The planned and made quantity summed over the positions of each requested work order.
    /// </summary>
    public static IQueryable<PositionTotals> PositionQuantityTotals(IQueryable<WorkOrderPositionDto> positions, List<int> workOrderIds) =>
        positions.Where(p => workOrderIds.Contains(p.DocEntry))
            .GroupBy(p => p.DocEntry)
            .Select(g => new PositionTotals(
                g.Key,
                g.Sum(p => p.QuantityPlanned ?? 0m),
                g.Sum(p => p.QuantityMade ?? 0m)));

    /// <summary>
    /// Trims and upper-cases a resource code, as the load buckets are keyed.
    /// </summary>
    public static string NormalizeResource(string? code) => (code ?? string.Empty).Trim().ToUpperInvariant();

    /// <summary>
    /// Joins capacity and load per resource, merging codes that only differ by case,
    /// most utilised first.
    /// </summary>
    public static IEnumerable<ResourceLoadRow> CombineLoad(
        IEnumerable<ResourceHours> capacity,
        IEnumerable<ResourceMinutes> load,
        decimal threshold)
    {
        // Capacity rows whose codes differ only by case or surrounding spaces are summed under one
        // key: "cnc1" with 20 hours and "CNC1 " with 10 give CNC1 with 30.
        var capacityByResource = capacity.GroupBy(x => NormalizeResource(x.Resource))
            .ToDictionary(g => g.Key, g => g.Sum(x => x.Hours));

        // Minutes become hours after summing: 90 + 30 minutes give 2 hours.
        var loadByResource = load.GroupBy(x => NormalizeResource(x.Resource))
            .ToDictionary(g => g.Key, g => g.Sum(x => x.Minutes) / 60m);

        // The union keeps resources with capacity but no load (utilisation 0) and load with no
        // capacity (utilisation null). Empty codes from null or blank resources are dropped. A
        // null utilisation sorts as -1, after every computed value, and ties are ordered by code.
        return capacityByResource.Keys.Union(loadByResource.Keys)
            .Where(code => code.Length > 0)
            .Select(code => ToLoadRow(code, capacityByResource.GetValueOrDefault(code), loadByResource.GetValueOrDefault(code), threshold))
            .OrderByDescending(x => x.Utilization ?? -1m)
            .ThenBy(x => x.Resource, StringComparer.Ordinal);
    }

    /// <summary>
    /// The day-by-day capacity and load of one resource: load is grouped by the
    /// allocation's own start date.
    /// </summary>
    public static List<ResourceLoadDay> BuildDays(
        IEnumerable<ResourceCalendarDto> calendar,
        IEnumerable<ResourceAllocationDto> allocations,
        DateTime from,
        DateTime before,
        decimal threshold)
    {
        // Daily capacity is hours per day times the machine or person count, with a missing count
        // taken as 1 and missing hours as 0.
        var capacityByDay = calendar.GroupBy(x => x.Date.Date)
            .ToDictionary(g => g.Key, g => g.Sum(x => x.CapacityHoursPerDay.GetValueOrDefault() * x.MachinePersonCount.GetValueOrDefault(1m)));

        // Allocations without a start date are skipped. The rest are bucketed by the date part of
        // their start, so a long operation counts entirely on its first day.
        var loadByDay = allocations.Where(x => x.StartDate.HasValue)
            .GroupBy(x => x.StartDate!.Value.Date)
            .ToDictionary(g => g.Key, g => g.Sum(x => x.TimeMinutes.GetValueOrDefault()) / 60m);

        var days = new List<ResourceLoadDay>();

        // One entry per day from the first day up to but not including the exclusive bound: seven
        // entries for the default range.
        for (var day = from; day < before; day = day.AddDays(1))
        {
            // The code is left empty because the breakdown belongs to the single requested
            // resource. The utilisation and overload rules are the same as in the summary rows.
            var row = ToLoadRow(string.Empty, capacityByDay.GetValueOrDefault(day), loadByDay.GetValueOrDefault(day), threshold);
            days.Add(new ResourceLoadDay(day, row.CapacityHours, row.LoadHours, row.Utilization, row.Overloaded));
        }

        return days;
    }

    /// <summary>
    /// Calendar hours summed per stored resource code, before codes are merged by case.
    /// </summary>
    public sealed record ResourceHours(string Resource, decimal Hours);

    /// <summary>
    /// Allocation minutes summed per stored resource code, before codes are merged by case.
    /// </summary>
    public sealed record ResourceMinutes(string Resource, int Minutes);

    /// <summary>
    /// Utilization is load over capacity as a ratio (0.9 = 90%), null when the resource has no
    /// capacity.
    /// </summary>
    public sealed record ResourceLoadRow(
        string Resource,
        decimal CapacityHours,
        decimal LoadHours,
        decimal? Utilization,
        bool Overloaded);

    /// <summary>
    /// The same figures as a summary row, for one day of one resource.
    /// </summary>
    public sealed record ResourceLoadDay(
        DateTime Date,
        decimal CapacityHours,
        decimal LoadHours,
        decimal? Utilization,
        bool Overloaded);

    /// <summary>
    /// DateTo is the inclusive last day of the range, while the queries use the day after it.
    /// </summary>
    public sealed record ResourceLoadOverview(
        DateTime DateFrom,
        DateTime DateTo,
        decimal OverloadThreshold,
        IReadOnlyList<ResourceLoadRow> Items,
        int TotalCount,
        int Skip,
        bool HasMore,
        int? NextSkip,
        IReadOnlyList<ResourceLoadDay>? Days);

    /// <summary>
    /// Planned hours per resource code as stored on the calendar.
    /// </summary>
    public static IQueryable<ResourceHours> CapacityByResource(IQueryable<ResourceCalendarDto> calendar) =>
        calendar.GroupBy(x => x.Resource)
            .Select(g => new ResourceHours(g.Key, g.Sum(x => (x.CapacityHoursPerDay ?? 0m) * (x.MachinePersonCount ?? 1m))));

    /// <summary>
    /// Planned minutes per resource code as scheduled on the work orders.
    /// </summary>
    public static IQueryable<ResourceMinutes> LoadByResource(IQueryable<ResourceAllocationDto> allocations) =>
        allocations.GroupBy(x => x.Resource)
            .Select(g => new ResourceMinutes(g.Key, g.Sum(x => x.TimeMinutes ?? 0)));

    /// <summary>
    /// Reads the shortage lines of all given work orders in pages of 500 and counts lines per work
    /// order. Work orders without a shortage get no entry, which callers read as 0.
    /// </summary>
    private static async Task<Dictionary<int, int>> CountShortagesAsync(IMaterialRequirementRepository materialRequirements, List<int> workOrderIds, CancellationToken cancellationToken)
    {
        var counts = new Dictionary<int, int>();
        var page = 1;
        var read = 0;
        MaterialRequirementResult result;

        // The loop stops on an empty page or once the lines read reach the reported total, so an
        // empty result costs a single call.
        do
        {
            var request = new MaterialRequirementRequest
            {
                WorkOrderIds = workOrderIds,
                OnlyShortage = true,
                Page = page,
                PageSize = 500
            };

            request.Normalize();

            result = await materialRequirements.LoadMaterialRequirementsAsync(request, cancellationToken);

            foreach (var line in result.Results)
            {
                // Each returned line adds one to its work order's count.
                counts[line.WorkOrderId] = counts.GetValueOrDefault(line.WorkOrderId) + 1;
            }

            read += result.Results.Count;
            // The page number advances by one each pass, matching the 1-based paging of the
            // request.
            page++;
        } while (result.Results.Count > 0 && read < result.TotalCount);

        return counts;
    }

    /// <summary>
    /// Returns a percentage rounded to one decimal, with a missing actual counted as 0: 45 of 60
    /// gives 75.0. A planned value that is null or 0 gives null.
    /// </summary>
    private static decimal? Percent(decimal? actual, decimal? planned) =>
        planned.HasValue && planned != 0 ? Math.Round(actual.GetValueOrDefault() / planned.Value * 100, 1) : null;

    private static ResourceLoadRow ToLoadRow(string resource, decimal capacityHours, decimal loadHours, decimal threshold)
    {
        // Utilisation is rounded to three decimals as a ratio: 36 hours of load on 40 hours of
        // capacity gives 0.9.
        var utilization = capacityHours <= 0 ? (decimal?)null : Math.Round(loadHours / capacityHours, 3);
        // Overloaded means strictly above the threshold, so 0.9 against the default 0.9 is not
        // overloaded. Without capacity, any load at all counts as overloaded.
        var overloaded = utilization.HasValue ? utilization.Value > threshold : loadHours > 0;

        // Hours are rounded to two decimals only for output; the utilisation was already computed
        // from the unrounded values.
        return new ResourceLoadRow(resource, Math.Round(capacityHours, 2), Math.Round(loadHours, 2), utilization, overloaded);
    }

    /// <summary>
    /// Planned and made quantities summed per work order by PositionQuantityTotals, with nulls as
    /// zero.
    /// </summary>
    public sealed record PositionTotals(int DocEntry, decimal Planned, decimal Made);

    /// <summary>
    /// The number of open active operations per work order, from OpenOperationCounts.
    /// </summary>
    public sealed record OperationCount(int DocEntry, int Count);
}
