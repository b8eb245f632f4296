/*
 * Names the goods receipt PO for posting, logging and messages, and reads it through two helpers.
 * One picks the batch that a receipt books into, releasing an on-order reservation first. The
 * other returns a receivable purchase order line as a DTO, or null when the line is not
 * receivable.
 */
using BeasBusiness.Helpers;
using BeasBusiness.Models.Batch;
using BeasBusiness.Models.Common;
using BeasBusiness.Models.DataTable;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService
{
    private const string GoodsReceiptPOEntity         = "PurchaseDeliveryNotes";
    private const string GoodsReceiptPOScreen         = "Goods Receipt PO";
    private const string GoodsReceiptPODocument       = "goods receipt PO";
    private const string ReceiptQcWarehouseSetting     = "mw_wareneingang_whs";
    private const string ReceiptQcWarehouseRuleSetting = "mw_wareneingang_qsy";

    /// <summary>Resolves the booking batch and releases an existing batch reservation.</summary>
    private async Task<Resolution<ResolvedBatch>?> ResolveReceivedBatchAsync(
        ResolvedItem item,
        string? requested,
        CancellationToken ct)
    {
        // For items without batch management, no batch lookup happens and null is returned.
        if (!item.ManageBatch) return null;
        var b = await ResolveBatchExactAsync(item.ItemCode, requested, ct);
        if (b.Refusal != null) return new Resolution<ResolvedBatch>(null, b.Refusal);
        // A batch marked on order has that status cleared before booking, and a batch on demand is
        // accepted unchanged. A batch with any other status is refused with its batch number.
        if (b.Value!.Status == BatchStatusOnOrder) { await ClearBatchOnOrderStatusAsync(b.Value, ct); }
        else if (b.Value.Status != BatchStatusOnDemand)
            return new Resolution<ResolvedBatch>(null,
                Refuse("INVENTORY_TRANSACTIONS.REFUSED_BATCH_NOT_ON_ORDER", b.Value.BatchNumber));
        return b;
    }

    public async Task<PurchaseOrderLineInfoDto?> GetPurchaseOrderLineAsync(
        int docNum, int lineNumber, CancellationToken ct = default)
    {
        // Only lines that ReceivableOrderLines yields can be found; any other pair of entry and
        // line number returns null.
        var l = await ReceivableOrderLines()
            .Where(x => x.DocEntry == docNum && x.LineNum == lineNumber)
            .FirstOrDefaultAsync(ct);
        if (l == null) return null;
        // A null quantity on the order line is reported as zero.
        return new PurchaseOrderLineInfoDto
        {
            DocNum        = l.DocEntry,
            LineNumber    = l.LineNum,
            ItemCode      = l.ItemCode!,
            ItemDescri    = l.ItemDescri,
            Quantity      = l.Quantity ?? 0m,
            WarehouseCode = l.WarehouseCode,
            LineStatus    = l.LineStatus,
        };
    }
}
