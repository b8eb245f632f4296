/*
 * Exposes two MCP tools that answer work-order questions with counts computed in the database
 * rather than with raw rows. Each tool starts from the repository's query, narrows it by optional
 * filters, and runs its work inside McpToolExecutor.ExecuteJsonAsync under its tool name,
 * returning the string that helper produces. The KPI tool runs three count queries over the same
 * filtered query, and the status tool runs one grouped query.
 */
using System.ComponentModel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Business-level summaries over work orders. These are the "answer" tools for
/// dashboard-style questions ("how many open orders does customer X have?")
/// — counts and breakdowns, not raw rows for the model to count itself.
/// </summary>
[McpServerToolType]
public sealed class AnalyticsTools
{
    [McpServerTool(Name = "work_orders_kpis"),
     Description("Returns headline work-order counts: open, closed, and overdue-open " +
                 "(delivery date already passed and still open). Optionally scoped to " +
                 "one customer and/or item.")]
    public static async Task<string> WorkOrderKpisAsync(
        IWorkOrdersRepository workOrders,
        ILogger<AnalyticsTools> logger,
        [Description("Exact customer (business partner) card code to scope the KPIs to.")]
        string? customerId = null,
        [Description("Exact main item code to scope the KPIs to.")]
        string? itemCode = null,
        CancellationToken cancellationToken = default)
    {
        return await McpToolExecutor.ExecuteJsonAsync(logger, "work_orders_kpis", async () =>
        {
            var query = workOrders.Get();
            // An empty string is treated like null, so it applies no customer filter.
            if (!string.IsNullOrEmpty(customerId))
            {
                query = query.Where(x => x.CustomerId == customerId);
            }
            // The item filter stacks on the customer filter, so giving both means matching both.
            if (!string.IsNullOrEmpty(itemCode))
            {
                query = query.Where(x => x.Item == itemCode);
            }

            // DateTime.Today is today's local date at midnight, so an order due today is not
            // overdue. Only delivery dates strictly before today count.
            var today = DateTime.Today;
            var open = await query.CountAsync(x => x.Closed == false, cancellationToken);
            var closed = await query.CountAsync(x => x.Closed == true, cancellationToken);
            var overdueOpen = await query.CountAsync(
                x => x.Closed == false && x.DeliveryDate != null && x.DeliveryDate < today,
                cancellationToken);

            // The total is derived rather than counted: 12 open and 30 closed give a total of 42.
            return new { open, closed, overdueOpen, total = open + closed };
        });
    }

    [McpServerTool(Name = "work_orders_by_status"),
     Description("Breaks down work orders by status id, returning the count per status " +
                 "(largest first). Use closed to restrict to open or closed orders.")]
    public static async Task<string> WorkOrdersByStatusAsync(
        IWorkOrdersRepository workOrders,
        ILogger<AnalyticsTools> logger,
        [Description("true = only closed, false = only open. Omit for both.")]
        bool? closed = null,
        CancellationToken cancellationToken = default)
    {
        return await McpToolExecutor.ExecuteJsonAsync(logger, "work_orders_by_status", async () =>
        {
            var query = workOrders.Get();
            // When closed is omitted, the breakdown covers open and closed orders together.
            if (closed.HasValue)
            {
                query = query.Where(x => x.Closed == closed.Value);
            }

            // Count each status in a single grouped query.
            var breakdown = await query
                .GroupBy(x => x.StatusId)
                .Select(g => new { StatusId = g.Key, Count = g.Count() })
                .OrderByDescending(row => row.Count)
                .ToListAsync(cancellationToken);

            // Each row pairs a status id with its count, largest first. The order of statuses with
            // equal counts is left to the database.
            return breakdown;
        });
    }
}
