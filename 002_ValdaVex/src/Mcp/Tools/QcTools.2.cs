/*
 * Exposes two read-only MCP tools over QC orders. Both first require the caller to hold Read
 * access on "qc-orders" and only then query the repository. The search tool filters by exact item
 * code and batch number, returning the newest orders first up to a clamped limit. The get tool
 * returns every row for one charge id, ordered by node id. ExecuteJsonAsync serializes both
 * results.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Services.Repositories.Entities;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

[McpServerToolType]
public sealed class QcTools
{
    /// <summary>
    /// Unlike the QC plan tools, item code and batch number here are exact equality matches, not
    /// substring matches.
    /// </summary>
    [McpServerTool(Name = "qc_orders_search")]
    [Description("Searches quality control (QC) orders with item, batch, inspection, and origin document context.")]
    public static Task<string> SearchQcOrdersAsync(
        IQcOrdersRepository qcOrders,
        IHttpContextAccessor httpContextAccessor,
        IAuthorizationService authorizationService,
        ILogger<QcTools> logger,
        [Description("Exact item code under inspection.")] string? itemCode = null,
        [Description("Exact batch number under inspection.")] string? batchNumber = null,
        [Description("Maximum rows to return (1-200, default 50). Newest first.")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "qc_orders_search", async () =>
        {
            // The permission check runs before the query is built, so a caller without Read access
            // on "qc-orders" triggers no database read.
            await McpAuthorization.EnsureAsync(httpContextAccessor, authorizationService, "qc-orders", AccessLevel.Read);
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = qcOrders.Get();
            if (!string.IsNullOrEmpty(itemCode)) query = query.Where(x => x.ItemCode == itemCode);
            if (!string.IsNullOrEmpty(batchNumber)) query = query.Where(x => x.BatchNumber == batchNumber);
            // Descending DocumentNumber means a limit of 10 returns the ten highest-numbered
            // orders, which are the newest.
            return await query.OrderByDescending(x => x.DocumentNumber).Take(take).ToListAsync(cancellationToken);
        });

    /// <summary>
    /// chargeId is required and no limit applies, so every node row of that charge is returned.
    /// </summary>
    [McpServerTool(Name = "qc_orders_get")]
    [Description("Gets the QC order rows for one charge id (a QC order can have multiple nodes per charge).")]
    public static Task<string> GetQcOrderAsync(
        IQcOrdersRepository qcOrders,
        IHttpContextAccessor httpContextAccessor,
        IAuthorizationService authorizationService,
        ILogger<QcTools> logger,
        [Description("Exact QC charge id.")] string chargeId,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "qc_orders_get", async () =>
        {
            await McpAuthorization.EnsureAsync(httpContextAccessor, authorizationService, "qc-orders", AccessLevel.Read);
            // A charge id with no match yields an empty list rather than an error, and ordering by
            // NodeId returns the nodes in sequence.
            return await qcOrders.Get().Where(x => x.ChargeId == chargeId).OrderBy(x => x.NodeId).ToListAsync(cancellationToken);
        });
}
