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

    /// <summary>
    /// Checks a purchase order line and resolves everything needed to receive goods against it. The
    /// first failing check returns its refusal and no later step runs, so the order of checks
    /// decides which refusal the caller sees.
    /// </summary>
    public async Task<Resolution<ReceivedOrderLine>> ResolveReceivableOrderLineAsync(GoodsReceiptPOLineRequestDto request,
                                                                                      DateTime? documentDate,
                                                                                      CancellationToken ct)
    {
        string reference = $"{request.PurchaseOrderEntry}/{request.PurchaseOrderLine}";

        var row = await (from line in beasContext.PurchaseOrderLines.AsNoTracking()
                         join order in beasContext.PurchaseOrders.AsNoTracking() on line.DocEntry equals order.DocEntry
                         where line.DocEntry == request.PurchaseOrderEntry && line.LineNum == request.PurchaseOrderLine
                         select new
                         {
                             DocNum = order.DocNum,
                             CardCode = order.CardCode,
                             DocStatus = order.DocStatus,
                             Canceled = order.Canceled,
                             LineStatus = line.LineStatus,
                             ItemCode = line.ItemCode,
                             ItemDescription = line.ItemDescription,
                             NumPerMsr = line.NumPerMsr,
                             WarehouseCode = line.WarehouseCode,
                             Project = line.Project,
                             Receivable = ReceivableOrderLines().Any(r => r.DocEntry == line.DocEntry && r.LineNum == line.LineNum)
                         }).FirstOrDefaultAsync(ct);

        if (row is null || EmptyToNull(row.ItemCode) is null)
            return Resolution<ReceivedOrderLine>.Refused("INVENTORY_TRANSACTIONS.REFUSED_PO_LINE_NOT_FOUND", reference);

        // Once the order is found, refusals quote the document number instead of the internal
        // entry, so later messages read as DocNum/line.
        reference = $"{row.DocNum}/{request.PurchaseOrderLine}";

        // A line is receivable only if its order is open and not cancelled and the line itself is
        // open; any other status is refused as closed before the receivable check runs.
        if (row.DocStatus != "O" || row.Canceled == "Y" || row.LineStatus != "O")
            return Resolution<ReceivedOrderLine>.Refused("INVENTORY_TRANSACTIONS.REFUSED_PO_LINE_CLOSED", reference);

        if (!row.Receivable)
            return Resolution<ReceivedOrderLine>.Refused("INVENTORY_TRANSACTIONS.REFUSED_PO_LINE_NOT_RECEIVABLE", reference);

        // A missing or non-positive factor falls back to 1, so the quantity passes through
        // unchanged; for example, 3 units with NumPerMsr 12 become 36, and with NumPerMsr 0 stay
        // 3.
        decimal conversionFactor = row.NumPerMsr is not null and > 0 ? row.NumPerMsr.Value : 1m;
        decimal quantityBuyUnit = request.Quantity * conversionFactor;

        Resolution<ResolvedItem> item = await ResolveItemAsync(new LineInput(row.ItemCode!,
                                                                             request.ItemDescription ?? row.ItemDescription,
                                                                             request.Version,
                                                                             quantityBuyUnit),
                                                               ct);

        if (item.Refusal is not null)
            return Resolution<ReceivedOrderLine>.From(item.Refusal);

        // A warehouse given on the request takes precedence over the line's; blank strings count
        // as absent in both.
        Resolution<ResolvedWarehouse> warehouse = await ResolveLineWarehouseAsync(EmptyToNull(request.WarehouseCode) ?? EmptyToNull(row.WarehouseCode),
                                                                                  item.Value!,
                                                                                  true,
                                                                                  ct);

        if (warehouse.Refusal is not null)
            return Resolution<ReceivedOrderLine>.From(warehouse.Refusal);

        // The batch is resolved after the warehouse so a refused item or warehouse never reaches
        // the batch lookup.
        Resolution<ResolvedBatch> batch = await ResolveReceivedBatchAsync(item.Value!,
                                                                          request.BatchNumber,
                                                                          ct);

        if (batch.Refusal is not null)
            return Resolution<ReceivedOrderLine>.From(batch.Refusal);

        Resolution<ResolvedBin> bin = await ResolveBinAsync(warehouse.Value!,
                                                            request.BinCode,
                                                            false,
                                                            ct);

        if (bin.Refusal is not null)
            return Resolution<ReceivedOrderLine>.From(bin.Refusal);

        // SysNumber 0 marks a batch that does not exist yet; only such new batches of batch- or
        // serial-managed items get an expiry date, derived from the document date.
        DateTime? expirationDate = batch.Value!.SysNumber == 0 && (item.Value!.BatchManaged || item.Value.SerialManaged)
            ? await ItemExpirationDateAsync(item.Value.ItemCode, documentDate, ct)
            : null;

        // The request quantity is passed on unconverted; the purchase-unit quantity was only used
        // to resolve the item.
        return Resolution<ReceivedOrderLine>.Resolved(new ReceivedOrderLine(Compose(item.Value!, warehouse.Value!, bin.Value!, batch.Value!),
                                                                            (row.CardCode ?? "").Trim(),
                                                                            request.PurchaseOrderEntry,
                                                                            request.PurchaseOrderLine,
                                                                            request.Quantity,
                                                                            IsNewBatch: batch.Value.SysNumber == 0,
                                                                            DocumentDate: documentDate,
                                                                            ExpirationDate: expirationDate,
                                                                            Project: EmptyToNull(row.Project)));
    }
    #endregion
}
