/*
 * Serves two read-only sales order tools, each wrapping its query in
 * McpToolExecutor.ExecuteJsonAsync under a tool name that matches its attribute. The search tool
 * starts from the repository's queryable set, adds optional filters, orders and caps the rows,
 * then materializes them. The get tool loads one header by key and turns a missing order into an
 * McpException.
 */
using System.ComponentModel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// MCP tools exposing SAP sales orders (headers) to AI agents.
/// </summary>
[McpServerToolType]
public sealed class SalesOrderTools
{
    [McpServerTool(Name = "sales_orders_search"), Description("Searches SAP sales orders by customer or status. Returns header data: document number, customer, dates, and status.")]
    public static Task<string> SearchSalesOrdersAsync(ISalesOrdersRepository salesOrders, ILogger<SalesOrderTools> logger,
        [Description("Exact customer (business partner) card code.")] string? cardCode = null,
        [Description("SAP document status: 'O' = open, 'C' = closed. Omit for both.")] string? docStatus = null,
        [Description("Maximum rows to return (1-200, default 50). Newest first.")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "sales_orders_search", async () =>
        {
            // A missing limit becomes 50 and any other value is forced into 1..200, so 0 gives 1
            // and 500 gives 200.
            var max = Math.Clamp(limit ?? 50, 1, 200);
            var query = salesOrders.Get();
            // An empty string counts as omitted, just like null, so no customer filter is added.
            if (!string.IsNullOrEmpty(cardCode)) query = query.Where(x => x.CardCode == cardCode);
            if (!string.IsNullOrEmpty(docStatus)) query = query.Where(x => x.DocStatus == docStatus);
            // The ordering runs before Take, so the cap keeps the rows with the highest DocEntry.
            return await query.OrderByDescending(x => x.DocEntry).Take(max).ToListAsync(cancellationToken);
        });

    /// <summary>
    /// A null result from GetByKeyAsync is turned into an McpException whose message names the
    /// requested DocEntry.
    /// </summary>
    [McpServerTool(Name = "sales_orders_get"), Description("Gets one SAP sales order header by its DocEntry (integer key).")]
    public static Task<string> GetSalesOrderAsync(ISalesOrdersRepository salesOrders, ILogger<SalesOrderTools> logger,
        [Description("Sales order DocEntry.")] int docEntry,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "sales_orders_get", async () =>
            await salesOrders.GetByKeyAsync(docEntry)
            ?? throw new ModelContextProtocol.McpException($"Sales order {docEntry} was not found."));
}
