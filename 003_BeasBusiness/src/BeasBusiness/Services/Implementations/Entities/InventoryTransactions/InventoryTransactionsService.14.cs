/*
 * Turns one goods-receipt line request into a ReceivedOrderLine by resolving, in order, the item
 * line, then the received batch, then the referenced purchase order line, and returning the first
 * refusal met. The order line supplies supplier, entry, line number, price, unit, free text,
 * project and tax code. The request adds authorization, serial, order quantity and normalized
 * batch fields.
 */
using BeasBusiness.DB.Context;
using BeasBusiness.Models.General;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Model;
using ObjectService;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService(BeasContext beasContext,
                                                  IObjectService objectService) : IInventoryTransactionsRepository
{
    #region GoodsReceiptPO

    #endregion
    /// <summary>Resolves each GR/PO line and fills its flat read model with PO defaults.</summary>
    private async Task<Resolution<ReceivedOrderLine>> ResolveReceivedOrderLineAsync(
        GoodsReceiptPOLineRequestDto request, DateTime documentDate, CancellationToken ct)
    {
        // Uses the line's unit and falls back to the inventory unit when that is null. The batch
        // fields and the document date are passed along for batch matching.
        var r = await ResolveLineAsync(request.ItemCode, request.BatchNumber, request.SerialNumber,
            request.WarehouseCode, request.BinCode, request.Quantity,
            l => l.Uom ?? l.InventoryUom, ct,
            BatchResolver.FieldMap(request.BatchAttribute1, request.BatchAttribute2, request.BatchAttribute3,
                request.ManufacturingDate, request.AdmissionDate, request.ExpirationDate), documentDate);
        if (r.Refusal != null) return new Resolution<ReceivedOrderLine>(null, r.Refusal);
        var resolved = r.Value!;
        var b = await ResolveReceivedBatchAsync(resolved.Item, resolved.RequestedBatch, ct);
        // A null batch result is no refusal: the line is then built with a null batch value.
        if (b?.Refusal != null) return new Resolution<ReceivedOrderLine>(null, b.Refusal);

        var reference = await ResolvePurchaseOrderLineReferenceAsync(request.TargetBaseEntry, request.TargetBaseLine,
            resolved.Item.ItemCode,
            resolved.Item.PurchaseItemCode, resolved.Item.InventoryPerPurchasePackingUomEntry, resolved.Quantity, ct);
        if (reference.Refusal != null) return new Resolution<ReceivedOrderLine>(null, reference.Refusal);
        var order = reference.Value!;
        // A reference without supplier, entry or line number counts as a missing PO line even when
        // no refusal came back.
        if (order.CardCode == null || order.DocEntry == null || order.LineNumber == null)
            return new Resolution<ReceivedOrderLine>(null,
                Refuse("INVENTORY_TRANSACTIONS.REFUSED_PO_LINE_NOT_FOUND"));
        // Same-day receipt passes. A receipt dated one day before the order's date is refused. An
        // order without a date skips this check.
        if (order.DocDate is { } orderDate && documentDate < orderDate)
            return new Resolution<ReceivedOrderLine>(null,
                Refuse("INVENTORY_TRANSACTIONS.REFUSED_POSTING_BEFORE_PO_DATE"));

        // The warehouse ReceiptWarehouseAsync returns for this item replaces the requested one
        // when they differ.
        var qcWhs = await ReceiptWarehouseAsync(resolved.Item.ItemCode, resolved.WarehouseCode, ct);
        if (qcWhs != resolved.WarehouseCode) { resolved = resolved with { WarehouseCode = qcWhs }; }

        return new Resolution<ReceivedOrderLine>(new ReceivedOrderLine(
            resolved, order.CardCode, order.DocEntry.Value, order.LineNumber.Value, b?.Value, request.AuthorizationNumber,
            order.VisualOrder, order.GrossPrice, order.UnitMsr, order.FreeText, order.Project, order.TaxCode,
            request.MasterSerialNumber, request.OrderQuantity,
            BatchResolver.NormalizeFields(request.BatchAttribute1, request.BatchAttribute2, request.BatchAttribute3,
                request.ManufacturingDate, request.AdmissionDate, request.ExpirationDate)));
    }

}
