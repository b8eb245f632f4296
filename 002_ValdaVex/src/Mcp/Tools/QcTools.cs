/*
 * Exposes QC orders to MCP clients through two read-only tools that share the qc-orders
 * permission. One is a paged search by exact item and batch; the other returns every node row for
 * one charge id. Both query the same repository and run inside McpToolExecutor.ExecuteJsonAsync.
 */
using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>Quality control orders. Read-only.</summary>
[McpServerToolType]
public sealed class QcTools
{
    [McpServerTool(Name = "qc_orders_search", ReadOnly = true, Idempotent = true, OpenWorld = false),
     Description("Searches quality control (QC) orders with item, batch, inspection, and origin document context. Newest first."), RequirePermission("qc-orders")]
    public static async Task<CallToolResult> SearchQcOrdersAsync(
        IQcOrdersRepository qcOrders, ILogger<QcTools> logger,
        [Description("Exact item code under inspection.")] string? itemCode = null,
        [Description("Exact batch number under inspection.")] string? batchNumber = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) => await McpToolExecutor.ExecuteJsonAsync(logger, "qc_orders_search", async () =>
    {
        var query = qcOrders.Get();
        // Unlike the QC plan tools, the item code here is an exact match rather than a contains
        // search; an empty value counts as absent.
        if (!string.IsNullOrEmpty(itemCode)) query = query.Where(x => x.ItemCode == itemCode);
        if (!string.IsNullOrEmpty(batchNumber)) query = query.Where(x => x.BatchNumber == batchNumber);
        // Sorting by descending document number puts the highest numbers first. Charge id and node
        // id then fix the order within one document, so skip-based paging stays stable.
        return await McpPaging.ToPageAsync(query.OrderByDescending(x => x.DocumentNumber).ThenBy(x => x.ChargeId).ThenBy(x => x.NodeId), skip, limit, cancellationToken);
    });

    /// <summary>
    /// chargeId is required and is not checked for emptiness, so whatever string arrives is matched
    /// exactly. The result is an unpaged list sorted by NodeId, and it is empty when no row
    /// matches.
    /// </summary>
    [McpServerTool(Name = "qc_orders_get", ReadOnly = true, Idempotent = true, OpenWorld = false),
     Description("Gets the QC order rows for one charge id (a QC order can have multiple nodes per charge)."), RequirePermission("qc-orders")]
    public static async Task<CallToolResult> GetQcOrderAsync(
        IQcOrdersRepository qcOrders, ILogger<QcTools> logger,
        [Description("Exact QC charge id.")] string chargeId, CancellationToken cancellationToken = default) => await McpToolExecutor.ExecuteJsonAsync(logger, "qc_orders_get", async () =>
        await qcOrders.Get().Where(x => x.ChargeId == chargeId).OrderBy(x => x.NodeId).ToListAsync(cancellationToken));
}
