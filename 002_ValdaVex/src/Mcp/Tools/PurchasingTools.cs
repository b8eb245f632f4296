/*
 * Three read-only MCP search tools are exposed here, and each is gated by its own read-level
 * permission key. Each one takes a queryable from its repository and narrows it with optional
 * filters. It then puts the rows in a fixed order and pages them with skip and limit. The work
 * runs inside McpToolExecutor.ExecuteJsonAsync under the tool's name. The methods are static and
 * share no state, because every dependency arrives as a parameter.
 */
using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.PurchaseRequest;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// The purchasing and production queues, three ways to answer "what do we still owe or plan":
/// the SAP purchase order lines not yet received, the purchase requests the MRP proposed, and
/// the production requests it proposed.
/// </summary>
[McpServerToolType]
public sealed class PurchasingTools
{
    /// <summary>
    /// Read access to the goods-receipt-po permission gates this tool, not a
    /// purchase-order-specific key.
    /// </summary>
    [RequirePermission("goods-receipt-po", AccessLevel.Read)]
    [McpServerTool(Name = "open_purchase_order_lines_search", ReadOnly = true, Idempotent = true,
        OpenWorld = false)]
    [Description("Searches open SAP purchase order lines (what is still to be received): vendor, item, open quantity, warehouse and ship date.")]
    public static Task<CallToolResult> SearchOpenPurchaseOrderLinesAsync(
        IInventoryTransactionsRepository inventoryTransactions,
        ILogger<PurchasingTools> logger,
        [Description("Vendor card code to match exactly.")] string cardCode = null,
        [Description("Item code to match exactly.")] string itemCode = null,
        [Description("Purchase order DocNum to match exactly.")] int? docNum = null,
        [Description("Only lines due on or before this date (ISO 8601).")] DateTime? dueBefore = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "open_purchase_order_lines_search", async () =>
        {
            // Each optional filter below adds another Where to this query, so any filters given
            // combine with AND.
            IQueryable<OpenPurchaseOrderLineDto> query = inventoryTransactions.GetOpenPurchaseOrderLines();

            // A null or empty string counts as an omitted filter, so passing "" returns all
            // vendors rather than matching blank codes.
            if (!string.IsNullOrEmpty(cardCode))
                query = query.Where(x => x.CardCode == cardCode);
            if (!string.IsNullOrEmpty(itemCode))
                query = query.Where(x => x.ItemCode == itemCode);
            // The DocNum filter is added only when the caller supplies a value; zero is still
            // applied as a real match.
            if (docNum.HasValue)
                query = query.Where(x => x.DocNum == docNum);
            if (dueBefore.HasValue)
            {
                // The time of day is dropped, so a dueBefore of noon on some day becomes midnight
                // of that day. A line shipping later that same day is excluded only if ShipDate
                // carries a time.
                DateTime due = dueBefore.Value.Date;
                // Lines with no ship date are left out whenever this filter is used.
                query = query.Where(x => x.ShipDate != null && x.ShipDate <= due);
            }

            // DocEntry and LineNum break ties between equal ship dates, so the order is total and
            // skip-based pages don't shift between calls.
            return await query.OrderBy(x => x.ShipDate).ThenBy(x => x.DocEntry).ThenBy(x => x.LineNum)
                .ToPageAsync(skip, limit, cancellationToken);
        });

    /// <summary>
    /// The logic matches the purchase-order search, except that it filters on DeliveryDate and has
    /// no document-number filter.
    /// </summary>
    [RequirePermission("purchase-requests", AccessLevel.Read)]
    [McpServerTool(Name = "purchase_requests_search", ReadOnly = true, Idempotent = true,
        OpenWorld = false)]
    [Description("Searches Beas purchase requests (MRP proposals to buy): item, supplier, quantity, delivery date and, once converted, the SAP document created from them.")]
    public static Task<CallToolResult> SearchPurchaseRequestsAsync(
        IPurchaseRequestsRepository purchaseRequests,
        ILogger<PurchasingTools> logger,
        [Description("Item code to match exactly.")] string itemCode = null,
        [Description("Supplier card code to match exactly.")] string cardCode = null,
        [Description("Only requests due on or before this date (ISO 8601).")] DateTime? dueBefore = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "purchase_requests_search", async () =>
        {
            // Without filters this returns every purchase request the repository exposes,
            // including converted ones.
            IQueryable<PurchaseRequestDto> query = purchaseRequests.Get();

            // As above, empty strings are ignored rather than matched.
            if (!string.IsNullOrEmpty(itemCode))
                query = query.Where(x => x.ItemCode == itemCode);
            if (!string.IsNullOrEmpty(cardCode))
                query = query.Where(x => x.CardCode == cardCode);
            if (dueBefore.HasValue)
            {
                // Truncating to the date keeps the cutoff at midnight of the given day.
                DateTime due = dueBefore.Value.Date;
                // Requests with no delivery date are excluded only while this date filter is
                // active.
                query = query.Where(x => x.DeliveryDate != null && x.DeliveryDate <= due);
            }

            // Id breaks ties between equal delivery dates so paging stays stable.
            return await query.OrderBy(x => x.DeliveryDate).ThenBy(x => x.Id)
                .ToPageAsync(skip, limit, cancellationToken);
        });

    /// <summary>
    /// This tool has a confirmation filter but no supplier filter.
    /// </summary>
    [RequirePermission("production-requests", AccessLevel.Read)]
    [McpServerTool(Name = "production_requests_search", ReadOnly = true, Idempotent = true,
        OpenWorld = false)]
    [Description("Searches Beas production requests (MRP proposals to manufacture, not yet work orders): item, quantity, delivery date, warehouse and the demand they come from.")]
    public static Task<CallToolResult> SearchProductionRequestsAsync(
        IProductionRequestsRepository productionRequests,
        ILogger<PurchasingTools> logger,
        [Description("Item code to match exactly.")] string itemCode = null,
        [Description("True = only confirmed requests, false = only unconfirmed. Omit for all.")] bool? confirmed = null,
        [Description("Only requests due on or before this date (ISO 8601).")] DateTime? dueBefore = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "production_requests_search", async () =>
        {
            // The production requests come back as MrpOrderDto rows.
            IQueryable<MrpOrderDto> query = productionRequests.Get();

            if (!string.IsNullOrEmpty(itemCode))
                query = query.Where(x => x.ItemCode == itemCode);
            // When confirmed is omitted, no confirmation filter is added. True or false selects
            // exactly the rows whose Confirmed equals that value.
            if (confirmed.HasValue)
                query = confirmed.Value
                    ? query.Where(x => x.Confirmed == true)
                    : query.Where(x => x.Confirmed == false);
            if (dueBefore.HasValue)
            {
                // The same midnight truncation applies as in the other tools.
                DateTime due = dueBefore.Value.Date;
                query = query.Where(x => x.DeliveryDate != null && x.DeliveryDate <= due);
            }

            // Ordering by DeliveryDate and then Id gives a repeatable order for the NextSkip
            // paging described to callers.
            return await query.OrderBy(x => x.DeliveryDate).ThenBy(x => x.Id)
                .ToPageAsync(skip, limit, cancellationToken);
        });
}
