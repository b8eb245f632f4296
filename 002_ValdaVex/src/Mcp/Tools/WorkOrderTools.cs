/*
 * Exposes read-only Model Context Protocol tools for querying Beas work orders: a filtered, paged
 * search over headers, a lookup of one header by DocEntry, and lists of a work order's positions,
 * routing operations and material lines. Each tool hands its work to
 * McpToolExecutor.ExecuteJsonAsync as a lambda, which runs the repository query there. The search
 * path turns raw tool arguments into a WorkOrderSearchFilter, parses the progress text with
 * ParseStatus, composes predicates in Filter, orders the rows and passes the still-unexecuted
 * query to McpPaging. The other tools key every query on DocEntry and return rows in a fixed
 * order.
 */
using System.ComponentModel;
using System.Text.Json;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Holds no state, so every tool is a static method whose repositories and logger arrive as
/// parameters for each call.
/// </summary>
[McpServerToolType]
public sealed class WorkOrderTools
{
    [RequirePermission("work-orders", AccessLevel.View)]
    [McpServerTool(Name = "work_orders_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description(
        "Searches Beas work orders (production orders). Returns header data: status, customer, item, " +
        "dates, and quantities, newest first, one page at a time with the total count.")]
    public static Task<CallToolResult> SearchWorkOrdersAsync(
        IWorkOrdersRepository workOrders,
        IWorkOrderRoutingsRepository workOrderRoutings,
        ILogger<WorkOrderTools> logger,
        [Description("Exact main item code of the work order.")] string? itemCode = null,
        [Description("Exact customer (business partner) card code.")] string? customerId = null,
        [Description("true = only closed work orders, false = only open ones. Omit for both.")] bool? closed = null,
        [Description("Progress status: 'Open' (nothing booked yet), 'InWork' (time or receipts booked) or 'Closed'.")] string? status = null,
        [Description("Exact user-defined status code (StatusId).")] string? statusId = null,
        [Description("Exact priority code (PriorityId).")] string? priorityId = null,
        [Description("Only work orders with at least one routing operation on this resource code.")] string? resourceId = null,
        [Description("Delivery date from (ISO 8601 date, inclusive).")] DateTime? deliveryFrom = null,
        [Description("Delivery date to (ISO 8601 date, inclusive).")] DateTime? deliveryTo = null,
        [Description("Planned start date from (ISO 8601 date, inclusive).")] DateTime? startFrom = null,
        [Description("Planned start date to (ISO 8601 date, inclusive).")] DateTime? startTo = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
    {
        // ParseStatus runs inside the lambda, so an unknown status text throws within the executor
        // call rather than before it.
        return McpToolExecutor.ExecuteJsonAsync(logger, "work_orders_search", async () =>
        {
            var filter = new WorkOrderSearchFilter(
                itemCode, customerId, closed, ParseStatus(status), statusId, priorityId, resourceId,
                deliveryFrom, deliveryTo, startFrom, startTo);

            // The ordering is applied before paging so that skip and limit slice a stable
            // sequence, and NextSkip from one page lines up with the next.
            var query = Filter(workOrders.Get(), workOrderRoutings.Get(), filter)
                .OrderByDescending(x => x.DocEntry);

            // Null skip and limit are passed through unchanged; their defaults and bounds are left
            // to the paging helper.
            return await McpPaging.ToPageAsync(query, skip, limit, cancellationToken);
        });
    }

    /// <summary>
    /// The member names double as the accepted input words, because ParseStatus matches them with
    /// Enum.TryParse.
    /// </summary>
    public enum WorkOrderProgress { Open, InWork, Closed }

    /// <summary>Parses 'Open' / 'InWork' / 'Closed' (case-insensitive; accepts 'in work'
    /// for 'InWork'); null when not provided.</summary>
    public static WorkOrderProgress? ParseStatus(string? status)
    {
        // Null, empty or whitespace-only input means the progress filter is simply not applied.
        if (string.IsNullOrWhiteSpace(status))
            return null;

        // Removing spaces lets "in work" or "In Work" become "inwork", which the case-insensitive
        // parse then maps to InWork.
        var normalized = status.Replace(" ", string.Empty, StringComparison.Ordinal);

        if (Enum.TryParse<WorkOrderProgress>(normalized, ignoreCase: true, out var value))
            return value;

        // The message quotes the caller's original text, not the version with spaces removed.
        throw new ArgumentException($"Unknown status '{status}'. Use 'Open', 'InWork' or 'Closed'.");
    }

    /// <summary>The label shown in result rows.</summary>
    public static string ProgressLabel(WorkOrderProgress progress)
        => progress == WorkOrderProgress.InWork ? "In Work" : progress.ToString();

    /// <summary>Server-side predicate for a progress value.</summary>
    public static IQueryable<WorkOrderDto> WhereProgress(IQueryable<WorkOrderDto> query, WorkOrderProgress progress)
        => progress switch
        {
            WorkOrderProgress.Closed => query.Where(x => x.Closed == true),
            WorkOrderProgress.InWork => query.Where(x =>
                x.Closed == false && (x.Worktime > 0 || x.ReceiptCount > 0)),
            _ => query.Where(x =>
                x.Closed == false
                && (x.Worktime == null || x.Worktime <= 0)
                && (x.ReceiptCount == null || x.ReceiptCount <= 0)),
        };

    /// <summary>Applies structured work-order search filters. Dates are inclusive whole days.</summary>
    public static IQueryable<WorkOrderDto> Filter(
        IQueryable<WorkOrderDto> query,
        IQueryable<WorkOrderRoutingDto> routings,
        WorkOrderSearchFilter filter)
    {
        // Each supplied criterion adds another Where, so all criteria must hold together, and an
        // empty string counts the same as an omitted one.
        if (!string.IsNullOrEmpty(filter.ItemCode))
            query = query.Where(x => x.Item == filter.ItemCode);

        if (!string.IsNullOrEmpty(filter.CustomerId))
            query = query.Where(x => x.CustomerId == filter.CustomerId);

        // This flag combines with the progress filter, so closed=true together with status Open
        // can never match any row.
        if (filter.Closed.HasValue)
            query = query.Where(x => x.Closed == filter.Closed.Value);

        // Closed matches Closed == true. InWork needs an open order with Worktime > 0 or
        // ReceiptCount > 0. Open needs both values null or at most zero. For example, Worktime 0
        // with ReceiptCount 2 counts as InWork.
        if (filter.Status.HasValue)
            query = WhereProgress(query, filter.Status.Value);

        if (!string.IsNullOrEmpty(filter.StatusId))
            query = query.Where(x => x.StatusId == filter.StatusId);

        if (!string.IsNullOrEmpty(filter.PriorityId))
            query = query.Where(x => x.PriorityId == filter.PriorityId);

        // The routings query is only referenced inside the predicate, never enumerated here, so
        // the provider can evaluate the existence check as part of the same query.
        if (!string.IsNullOrEmpty(filter.ResourceId))
            query = query.Where(x => routings.Any(r => r.DocEntry == x.DocEntry && r.ResourceId == filter.ResourceId));

        if (filter.DeliveryFrom.HasValue)
        {
            // Dropping the time of day makes the lower bound start at midnight of the given day.
            var from = filter.DeliveryFrom.Value.Date;
            query = query.Where(x => x.DeliveryDate >= from);
        }

        if (filter.DeliveryTo.HasValue)
        {
            // The upper bound becomes midnight at the start of the following day and is compared
            // with <. A deliveryTo carrying a time of 14:00 therefore still matches rows stamped
            // 23:00 that day.
            var before = filter.DeliveryTo.Value.Date.AddDays(1);
            query = query.Where(x => x.DeliveryDate < before);
        }

        if (filter.StartFrom.HasValue)
        {
            // Start dates use the same whole-day rule as delivery dates; the bound is kept in a
            // local so the lambda captures a plain value.
            var from = filter.StartFrom.Value.Date;
            query = query.Where(x => x.StartDate >= from);
        }

        if (filter.StartTo.HasValue)
        {
            // An exclusive next-day bound keeps the whole StartTo day included.
            var before = filter.StartTo.Value.Date.AddDays(1);
            query = query.Where(x => x.StartDate < before);
        }

        // The query comes back composed but unexecuted, so the caller can still order and page it.
        return query;
    }

    /// <summary>The structured search filter, compared by value.</summary>
    public sealed record WorkOrderSearchFilter(
        string? ItemCode = null,
        string? CustomerId = null,
        bool? Closed = null,
        WorkOrderProgress? Status = null,
        string? StatusId = null,
        string? PriorityId = null,
        string? ResourceId = null,
        DateTime? DeliveryFrom = null,
        DateTime? DeliveryTo = null,
        DateTime? StartFrom = null,
        DateTime? StartTo = null);

    /// <summary>
    /// A missing work order becomes an McpException with the key in the message, instead of a null
    /// result.
    /// </summary>
    [RequirePermission("work-orders", AccessLevel.View)]
    [McpServerTool(Name = "work_orders_get", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Gets one Beas work order header by its DocEntry (integer key).")]
    public static Task<CallToolResult> GetWorkOrderAsync(
        IWorkOrdersRepository workOrders,
        ILogger<WorkOrderTools> logger,
        [Description("Work order DocEntry.")] int docEntry,
        CancellationToken cancellationToken = default)
    {
        // The ?? throw only fires when the repository returns null for the key.
        return McpToolExecutor.ExecuteJsonAsync(logger, "work_orders_get", async () =>
            await workOrders.GetByKeyAsync(docEntry) ??
            throw new McpException($"Work order {docEntry} was not found."));
    }

    /// <summary>
    /// This tool checks the "work-order-positions" permission area, unlike the sibling tools that
    /// check "work-orders".
    /// </summary>
    [RequirePermission("work-order-positions", AccessLevel.View)]
    [McpServerTool(Name = "work_order_positions_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description(
        "Lists the positions (produced items) of one work order: item, planned/made quantities, dates, and status.")]
    public static Task<CallToolResult> ListWorkOrderPositionsAsync(
        IWorkOrderPositionsRepository workOrderPositions,
        ILogger<WorkOrderTools> logger,
        [Description("Work order DocEntry.")] int docEntry,
        CancellationToken cancellationToken = default)
    {
        // An unknown DocEntry yields an empty list rather than an error, unlike work_orders_get.
        return McpToolExecutor.ExecuteJsonAsync(logger, "work_order_positions_list", async () => await workOrderPositions
            .Get()
            .Where(x => x.DocEntry == docEntry)
            .OrderBy(x => x.LineNumber)
            .ToListAsync(cancellationToken));
    }

    /// <summary>
    /// Lists operations for one work order, optionally narrowed to one position.
    /// </summary>
    [RequirePermission("work-orders", AccessLevel.View)]
    [McpServerTool(Name = "work_order_routings_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Lists the routing operations of one work order: resource, planned setup and run times.")]
    public static Task<CallToolResult> ListWorkOrderRoutingsAsync(
        IWorkOrderRoutingsRepository workOrderRoutings,
        ILogger<WorkOrderTools> logger,
        [Description("Work order DocEntry.")] int docEntry,
        [Description("Restrict to one position line number. Omit for all positions.")] int? lineNumber = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "work_order_routings_list", async () =>
        {
            // The DocEntry filter always applies; the line filter is layered on only when
            // supplied.
            var query = workOrderRoutings.Get().Where(x => x.DocEntry == docEntry);

            if (lineNumber.HasValue)
                query = query.Where(x => x.LineNumber == lineNumber.Value);

            // Rows come grouped by position line and then in PosId order within each position.
            return await query.OrderBy(x => x.LineNumber).ThenBy(x => x.PosId).ToListAsync(cancellationToken);
        });
    }

    /// <summary>
    /// Follows the same shape as the routings tool but reads material lines.
    /// </summary>
    [RequirePermission("work-orders", AccessLevel.View)]
    [McpServerTool(Name = "work_order_materials_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description(
        "Lists the BOM (material) lines of one work order: components, planned/booked quantities, " +
        "warehouse, and bin.")]
    public static Task<CallToolResult> ListWorkOrderMaterialsAsync(
        IWorkOrderMaterialsRepository workOrderMaterials,
        ILogger<WorkOrderTools> logger,
        [Description("Work order DocEntry.")] int docEntry,
        [Description("Restrict to one position line number. Omit for all positions.")] int? lineNumber = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "work_order_materials_list", async () =>
        {
            // An unknown DocEntry or lineNumber produces an empty list, not an exception.
            var query = workOrderMaterials.Get().Where(x => x.DocEntry == docEntry);

            if (lineNumber.HasValue)
                query = query.Where(x => x.LineNumber == lineNumber.Value);

            // Ordering by LineNumber then BomLineId gives a repeatable order for material lines
            // within each position.
            return await query.OrderBy(x => x.LineNumber).ThenBy(x => x.BomLineId).ToListAsync(cancellationToken);
        });
    }
}
