/*
 * Exposes two read-only MCP tools over sales orders: a filtered, paged search and a lookup of one
 * order by its DocEntry key. Both take ISalesOrdersRepository and a logger as injected parameters
 * and run their body through McpToolExecutor.ExecuteJsonAsync under the tool's own name, and both
 * require the "sales-orders" permission at read-only level.
 */
using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.Extensions.Logging;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>Read-only tools over SAP sales orders.</summary>
[McpServerToolType]
public sealed class SalesOrderTools
{
    /// <summary>
    /// The search and the single-order lookup share this permission key, so a caller granted one
    /// can use both.
    /// </summary>
    [RequirePermission("sales-orders", AccessLevel.ReadOnly)]
    [McpServerTool(Name = "sales_orders_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Searches SAP sales orders by customer or status. Returns header data: document number, customer, dates, and status. Newest first.")]
    public static Task<CallToolResult> SearchSalesOrdersAsync(
        ISalesOrdersRepository salesOrders,
        ILogger<SalesOrderTools> logger,
        [Description("Exact customer (business partner) card code.")] string? cardCode = null,
        [Description("SAP document status: 'O' = open, 'C' = closed. Omit for both.")] string? docStatus = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "sales_orders_search", async () =>
        {
            var query = salesOrders.Get();
            // cardCode is compared by equality, not as a substring; an empty value is treated as
            // omitted.
            if (!string.IsNullOrEmpty(cardCode))
            {
                query = query.Where(x => x.CardCode == cardCode);
            }

            // docStatus is passed through unchecked; the description names 'O' and 'C', and any
            // other value is compared as given.
            if (!string.IsNullOrEmpty(docStatus))
            {
                query = query.Where(x => x.DocStatus == docStatus);
            }

            // Descending DocEntry gives the newest-first order the description promises and a set
            // order for skip-based paging.
            return await McpPaging.ToPageAsync(query.OrderByDescending(x => x.DocEntry), skip, limit, cancellationToken);
        });

    [RequirePermission("sales-orders", AccessLevel.ReadOnly)]
    [McpServerTool(Name = "sales_orders_get", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Gets one SAP sales order header by its DocEntry (integer key).")]
    public static Task<CallToolResult> GetSalesOrderAsync(
        ISalesOrdersRepository salesOrders,
        ILogger<SalesOrderTools> logger,
        [Description("Sales order DocEntry.")] int docEntry,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "sales_orders_get", async () =>
        {
            // docEntry is a required integer with no default, and the lookup goes by key, not
            // through the filtered query.
            var found = await salesOrders.GetByKeyAsync(docEntry);
            // A null result becomes an McpException naming the key, so docEntry 42 yields "Sales
            // order 42 was not found." instead of a null result.
            return found ?? throw new McpException($"Sales order {docEntry} was not found.");
        });
}
