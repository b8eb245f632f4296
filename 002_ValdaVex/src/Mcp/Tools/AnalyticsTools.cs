/*
 * Answers two read-only MCP tool calls with work-order counts. Each method starts from the
 * repository's Get() query, narrows it by its optional arguments and runs the counting inside
 * McpToolExecutor.ExecuteJsonAsync under the tool's name. The KPI tool runs three separate count
 * queries over one filtered query. The status tool either groups by StatusId in the database, or
 * counts each progress state using WorkOrderTools' shared filter and label helpers and then sorts
 * by count.
 */
using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Headline work-order analytics: open, closed and overdue-open counts, and the status
/// breakdown that matches what the work-order board shows.
/// </summary>
/// <remarks>
/// [RequirePermission("work-orders", Read)] — both tools are gated on the work-order module's Read level.
/// </remarks>
[McpServerToolType]
public sealed class AnalyticsTools
{
    /// <summary>Open, closed, and overdue-open counts, optionally scoped to a customer and/or item.</summary>
    [Description("Returns headline work-order counts: open, closed, and overdue-open (delivery date already passed and still open). Optionally scoped to one customer and/or item.")]
    [RequirePermission("work-orders", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [McpServerTool(Name = "work_orders_kpis", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    public static Task<CallToolResult> WorkOrderKpisAsync(
        IWorkOrdersRepository workOrders,
        ILogger<AnalyticsTools> logger,
        [Description("Exact customer (business partner) card code to scope the KPIs to.")] string? customerId = null,
        [Description("Exact main item code to scope the KPIs to.")] string? itemCode = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "work_orders_kpis", async () =>
        {
            var query = workOrders.Get();

            // An empty string is treated like null, so it adds no filter; when both arguments are
            // given, the filters combine as AND.
            if (!string.IsNullOrEmpty(customerId))
            {
                query = query.Where(x => x.CustomerId == customerId);
            }
            if (!string.IsNullOrEmpty(itemCode))
            {
                query = query.Where(x => x.Item == itemCode);
            }

            // Overdue means the delivery date is before today's local midnight, so an order due
            // today is not overdue but one due yesterday is.
            var today = DateTime.Today;
            // Each count is its own database query, so the three figures can come from slightly
            // different moments.
            var open = await query.CountAsync(x => x.Closed == false, cancellationToken);
            var closed = await query.CountAsync(x => x.Closed == true, cancellationToken);
            var overdueOpen = await query.CountAsync(
                x => x.Closed == false && x.DeliveryDate != null && x.DeliveryDate < today,
                cancellationToken);

            // Total is derived here rather than counted: 12 open plus 30 closed gives 42.
            // OverdueOpen is a subset of Open and is not added again.
            return new { Open = open, Closed = closed, OverdueOpen = overdueOpen, Total = open + closed };
        });
    }

    /// <summary>One status and its work-order count.</summary>
    public sealed record WorkOrderStatusCount(string Status, int Count);

    /// <summary>Work orders counted by status — the same Open/In Work/Closed split the work-order board displays.</summary>
    [Description("Breaks down work orders by the Status the web shows — 'Open' (nothing booked yet), 'In Work' (time or receipts booked) or 'Closed' — returning the count per status (largest first). Set byStatusId=true to group by the user-defined status code (StatusId) instead; it is empty on most orders. Use closed to restrict to open or closed orders.")]
    [RequirePermission("work-orders", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [McpServerTool(Name = "work_orders_by_status", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    public static Task<CallToolResult> WorkOrdersByStatusAsync(
        IWorkOrdersRepository workOrders,
        ILogger<AnalyticsTools> logger,
        [Description("true = only closed, false = only open. Omit for both.")] bool? closed = null,
        [Description("true = group by the user-defined status code (StatusId) instead of the web Status.")] bool byStatusId = false,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "work_orders_by_status", async () =>
        {
            var query = workOrders.Get();

            if (closed.HasValue)
            {
                // Applied before either branch below, so both the StatusId grouping and the
                // progress counts respect it.
                query = query.Where(x => x.Closed == closed.Value);
            }

            if (byStatusId)
            {
                // Grouping and sorting run in the database; the key may be null or empty, since
                // most orders leave StatusId blank.
                var grouped = await query
                    .GroupBy(x => x.StatusId)
                    .Select(g => new { StatusId = g.Key, Count = g.Count() })
                    .OrderByDescending(row => row.Count)
                    .ToListAsync(cancellationToken);

                // The cast lets this branch and the list returned at the end share one lambda
                // return type.
                return (object)grouped;
            }

            // Only states that fit the closed filter are counted: true gives Closed alone, false
            // gives Open and In Work, and null gives all three.
            WorkOrderTools.WorkOrderProgress[] progresses = closed.HasValue
                ? closed.Value
                    ? new[] { WorkOrderTools.WorkOrderProgress.Closed }
                    : new[] { WorkOrderTools.WorkOrderProgress.Open, WorkOrderTools.WorkOrderProgress.InWork }
                : new[] { WorkOrderTools.WorkOrderProgress.Open, WorkOrderTools.WorkOrderProgress.InWork, WorkOrderTools.WorkOrderProgress.Closed };

            var counts = new List<WorkOrderStatusCount>();
            foreach (var progress in progresses)
            {
                // Runs one count query per state on the already-filtered query, so there are one
                // to three round trips.
                var count = await WorkOrderTools.WhereProgress(query, progress).CountAsync(cancellationToken);
                counts.Add(new WorkOrderStatusCount(WorkOrderTools.ProgressLabel(progress), count));
            }

            // Sorts in memory; the sort is stable, so on equal counts the order of the progress
            // array is kept, for example Open before In Work.
            return counts
                .OrderByDescending(row => row.Count)
                .ToList();
        });
    }
}
