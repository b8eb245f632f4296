/*
 * Posts a goods receipt against purchase order lines. First the request header is checked. Then
 * each line is resolved against its open, receivable order line and against its item, warehouse,
 * batch and bin. Finally the lines are built into one purchase delivery note that is posted
 * through TryPostToSapAsync. Every line must belong to orders of the same vendor, because the
 * document carries one card code, taken from the first resolved line. Only after a successful post
 * are Beas bin movements booked and QC orders created, and their errors are passed into the result
 * instead of cancelling the posting.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.QcOrder.QcOrderCreation;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService
{
    public async Task<InventoryTransactionResultDto> CreateGoodsReceiptPOAsync(
        GoodsReceiptPORequestDto request, string? currentUser, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // A null Lines collection becomes an empty list, so the header check sees a count of zero
        // rather than failing on null.
        var lines = request.Lines ?? [];
        var header = RefuseHeader(new DocumentHeader(request.DocumentDate, "", request.Comments), lines.Count);
        if (header != null) return header;
        // A blank vendor reference becomes null, so only a non-blank reference is length-checked
        // and sent as NumAtCard.
        var vendorReference = EmptyToNull(request.VendorReference);
        if (vendorReference is { Length: > VendorReferenceMaxLength })
            return Refuse("INVENTORY_TRANSACTIONS.REFUSED_VENDOR_REFERENCE_TOO_LONG", VendorReferenceMaxLength.ToString());

        // Both dates drop their time part; with neither date given, the document date and the tax
        // date are both today.
        var documentDate = (request.DocumentDate ?? DateTime.Today).Date;
        var taxDate = (request.TaxDate ?? documentDate).Date;
        // If any line is refused, that refusal is returned and nothing is posted.
        var received = await ResolveEachAsync(lines, line => ResolveReceivableOrderLineAsync(line, documentDate, ct));
        if (received.Refusal != null) return received.Refusal;
        string cardCode = received.Value![0].CardCode;
        // The comparison is ordinal, so codes that differ only in case count as different vendors;
        // codes are already trimmed during line resolution.
        var mixedVendor = received.Value.FindIndex(line => !string.Equals(line.CardCode, cardCode, StringComparison.Ordinal));
        if (mixedVendor >= 0)
        {
            var mixed = Refuse("INVENTORY_TRANSACTIONS.REFUSED_PO_VENDOR_MIXED", received.Value[mixedVendor].CardCode);
            mixed.LineNumber = mixedVendor + 1;
            return mixed;
        }
        var resolved = received.Value.Select(line => line.Line).ToList();

        // The chain stops at the first refusal: the document-date period, then the tax-date period
        // only when the two dates differ, then duplicate serials across all resolved lines.
        var refusal = await RefuseClosedPeriodAsync(documentDate, ct) ??
                      (taxDate != documentDate ? await RefuseClosedPeriodAsync(taxDate, ct) : null) ??
                      RefuseDuplicateSerials(resolved);
        if (refusal != null) return refusal;
        // The due date is the document date, and all three dates are sent as yyyy-MM-dd.
        var document = new SapPurchaseDeliveryNoteDto
        {
            CardCode      = cardCode,
            DocDate       = documentDate.ToString("yyyy-MM-dd"),
            DocDueDate    = documentDate.ToString("yyyy-MM-dd"),
            TaxDate       = taxDate.ToString("yyyy-MM-dd"),
            NumAtCard     = vendorReference,
            Comments      = EmptyToNull(request.Comments),
            DocumentLines = received.Value.Select((line, index) => BuildReceivedOrderLine(line, index)).ToList()
        };
        StampOrigin(document, GoodsReceiptPOTransactionType, GoodsReceiptPOScreen);

        var (documentEntry, documentNumber, postError) =
            await TryPostToSapAsync(GoodsReceiptPOEntity, document, GoodsReceiptPODocument,
                resolved.Select(line => line.ItemCode).ToList());
        // A post error returns before any bin booking or QC order, so nothing downstream runs for
        // an unposted document.
        if (postError != null) return postError;
        LogPosted(GoodsReceiptPODocument, GoodsReceiptPOScreen, resolved, documentEntry);

        // Each movement keeps the index of its line from before filtering, so lines without Beas
        // bins leave gaps but do not shift later lines; TakesOut false books stock into the bin.
        var binBookingErrors = await BookBeasBinsAsync(GoodsReceiptPOObjectType, GoodsReceiptPODocument, documentEntry,
            resolved.Select((line, index) => new BeasBinMovement(index, line, line.WarehouseCode, line.BinCode, TakesOut: false))
                    .Where(m => m.Line.BeasBins)
                    .ToList());

        var qcOrders = await CreatePurchaseReceiptQcOrdersAsync(
            documentEntry, documentNumber, documentDate, received.Value, currentUser);

        var result = PostedResult(documentEntry, documentNumber, resolved, binBookingErrors, qcOrders);
        // The total is the sum of the requested quantities before unit conversion: lines of 5 and
        // 3 give 8.
        result.Quantity = received.Value.Sum(line => line.OrderQuantity);
        return result;
    }

    private async Task<Resolution<ReceivedOrderLine>> ResolveReceivableOrderLineAsync(GoodsReceiptPOLineRequestDto request,
                                                                                      DateTime? documentDate,
                                                                                      CancellationToken ct)
    {
        // Until the order is found, the reference shows entry/line; afterwards it is rebuilt with
        // DocNum.
        string reference = $"{request.PurchaseOrderEntry}/{request.PurchaseOrderLine}";

        // This is a read-only lookup, and the receivable check runs as a subquery inside the same
        // query.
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

        // An order line with a blank item code is treated the same as a missing line.
        if (row is null || EmptyToNull(row.ItemCode) is null)
            return Resolution<ReceivedOrderLine>.Refused("INVENTORY_TRANSACTIONS.REFUSED_PO_LINE_NOT_FOUND", reference);

        reference = $"{row.DocNum}/{request.PurchaseOrderLine}";

        // The order must be open and not cancelled, and the line itself must be open.
        if (row.DocStatus != OpenStatus || row.Canceled == CancelledFlag || row.LineStatus != OpenStatus)
            return Resolution<ReceivedOrderLine>.Refused("INVENTORY_TRANSACTIONS.REFUSED_PO_LINE_CLOSED", reference);

        if (!row.Receivable)
            return Resolution<ReceivedOrderLine>.Refused("INVENTORY_TRANSACTIONS.REFUSED_PO_LINE_NOT_RECEIVABLE", reference);

        // A missing or non-positive NumPerMsr counts as 1. For example, 4 units with a factor of
        // 12 pass 48 to item resolution.
        decimal conversionFactor = row.NumPerMsr is not null and > 0 ? row.NumPerMsr.Value : 1m;
        decimal quantityBuyUnit = request.Quantity * conversionFactor;

        // A description in the request overrides the one on the order line.
        Resolution<ResolvedItem> item = await ResolveItemAsync(new LineInput(row.ItemCode!,
                                                                             request.ItemDescription ?? row.ItemDescription,
                                                                             request.Version,
                                                                             quantityBuyUnit, null, null),
                                                               ct);

        if (item.Refusal is not null)
            return Resolution<ReceivedOrderLine>.From(item.Refusal);

        // A non-blank warehouse in the request overrides the order line's warehouse.
        Resolution<ResolvedWarehouse> warehouse = await ResolveLineWarehouseAsync(EmptyToNull(request.WarehouseCode) ?? EmptyToNull(row.WarehouseCode),
                                                                                  item.Value!,
                                                                                  true,
                                                                                  ct);

        if (warehouse.Refusal is not null)
            return Resolution<ReceivedOrderLine>.From(warehouse.Refusal);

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

        // SysNumber 0 marks a batch that does not exist yet. An expiration date is computed only
        // for such new batch- or serial-managed stock, counted from the document date.
        DateTime? expirationDate = batch.Value!.SysNumber == 0 && (item.Value!.BatchManaged || item.Value.SerialManaged)
            ? await ItemExpirationDateAsync(item.Value.ItemCode, documentDate ?? DateTime.Today, ct)
            : null;

        // The stored quantity is the request quantity in order units, not the converted buy-unit
        // quantity; a null vendor code becomes an empty string.
        return Resolution<ReceivedOrderLine>.Resolved(new ReceivedOrderLine(Compose(item.Value!, warehouse.Value!, bin.Value!, batch.Value!),
                                                                            (row.CardCode ?? "").Trim(),
                                                                            request.PurchaseOrderEntry,
                                                                            request.PurchaseOrderLine,
                                                                            request.Quantity,
                                                                            NewBatch: batch.Value.SysNumber == 0,
                                                                            AdmissionDate: documentDate ?? DateTime.Today,
                                                                            ExpiryDate: expirationDate,
                                                                            Project: EmptyToNull(row.Project)));
    }
    /// <summary>
    /// QC Orders are created after the goods receipt is committed (failures are reported, not a cancelled posting).
    /// </summary>
    private async Task<QcOrderOutcome> CreatePurchaseReceiptQcOrdersAsync(
        int documentEntry, int? documentNumber, DateTime documentDate, IReadOnlyList<ReceivedOrderLine> received,
        string? currentUser)
    {
        // Each QC line keeps the index of its receipt line and adds that line's project and
        // vendor.
        var lines = received.Select((line, index) => ToQcOrderLine(line.Line, index, line.Line.WarehouseCode) with
        {
            ProjectCode = line.Project,
            CardCode = line.CardCode
        }).ToList();
        var outcome = await CreateQcOrdersAsync("W",
            documentEntry, documentNumber, documentDate, lines, currentUser);
        // Batch-status errors are appended to the QC outcome. An unexpected exception is logged
        // and added as a single error with LineNumber 0, while cancellation still propagates.
        try
        {
            outcome.Errors.AddRange(await SetPurchaseReceiptBatchStatusAsync(lines, outcome));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Batch statuses of goods receipt PO {DocumentEntry} could not be set", documentEntry);
            outcome.Errors.Add(new InventoryTransactionQcOrderErrorDto { LineNumber = 0, Message = ex.Message });
        }
        return outcome;
    }
}
