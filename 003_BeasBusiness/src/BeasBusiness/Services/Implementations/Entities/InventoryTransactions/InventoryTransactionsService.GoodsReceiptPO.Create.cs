using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.QcOrder.QcOrderCreation;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService
{
    public async Task<InventoryTransactionResultDto> CreateGoodsReceiptPOAsync(
        GoodsReceiptPORequestDto request, string? currentUser, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // A null line list is treated as empty and left to RefuseHeader to judge by its count.
        var lines = request.Lines ?? [];
        var header = RefuseHeader(new DocumentHeader(request.DocumentDate, null, request.Comments), lines.Count);
        if (header != null) return header;
        var vendorReference = EmptyToNull(request.VendorReference);
        if (vendorReference is { Length: > 100 })
            return Refuse("INVENTORY_TRANSACTIONS.REFUSED_VENDOR_REFERENCE_TOO_LONG", "100");

        // The time part is dropped so the period checks and the PO date comparison work on whole
        // days.
        var documentDate = (request.DocumentDate ?? DateTime.Today).Date;
        // With no tax date, the document date is used, which also skips the second period check.
        var taxDate = (request.TaxDate ?? documentDate).Date;
        var received = await ResolveEachAsync(lines, line => ResolveReceivedOrderLineAsync(line, documentDate, ct));
        if (received.Refusal != null) return received.Refusal;
        // Indexing the first line relies on RefuseHeader having refused an empty line list.
        string cardCode = received.Value![0].CardCode;
        // One receipt can only post against one vendor; the first line sets the vendor.
        var mixedVendor = received.Value.FindIndex(line => !string.Equals(line.CardCode, cardCode, StringComparison.Ordinal));
        if (mixedVendor >= 0)
        {
            var mixed = Refuse("INVENTORY_TRANSACTIONS.REFUSED_PO_VENDOR_MIXED", received.Value[mixedVendor].CardCode);
            // Reported line numbers are 1-based, so the third line (index 2) reports 3.
            mixed.LineNumber = mixedVendor + 1;
            return mixed;
        }
        var resolved = received.Value.Select(line => line.Line).ToList();

        // Checks run in this order and the first refusal wins; the tax date is checked only when
        // it differs from the document date.
        var refusal = await RefuseClosedPeriodAsync(documentDate, ct) ??
                      (taxDate != documentDate ? await RefuseClosedPeriodAsync(taxDate, ct) : null) ??
                      RefuseDuplicateSerials(resolved);
        if (refusal != null) return refusal;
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
        // Every checking step comes before this, so nothing is posted for a request that any line
        // would refuse.
        StampOrigin(document, "B", GoodsReceiptPOScreen);

        var (documentEntry, documentNumber, postError) =
            await TryPostToSapAsync(GoodsReceiptPOEntity, document, GoodsReceiptPODocument,
                resolved.Select(line => line.ItemCode).ToList());
        // After a successful post the receipt exists, so later bin and QC failures are returned in
        // the result rather than undoing the posting.
        if (postError != null) return postError;
        LogPosted(GoodsReceiptPODocument, GoodsReceiptPOScreen, resolved, documentEntry);

        var binBookingErrors = await BookBeasBinsAsync(TransType.InventoryGenEntry, GoodsReceiptPODocument, documentEntry,
            resolved.Select((line, index) => new BeasBinMovement(index, line, line.WarehouseCode, line.BinCode))
                    .Where(m => m.Line.BeasBins)
                    .ToList());

        var qcOrders = await CreatePurchaseReceiptQcOrdersAsync(
            documentEntry, documentNumber, documentDate, received.Value, currentUser);

        var result = PostedResult(documentEntry, documentNumber, resolved, binBookingErrors, qcOrders);
        // The total is the sum of the lines' OrderQuantity values, not the resolved stock
        // quantities.
        result.Quantity = received.Value.Sum(line => line.OrderQuantity);
        return result;
    }

    /// <summary>Resolves each GR/PO line and fills its flat read model with PO defaults.</summary>
    private async Task<Resolution<ReceivedOrderLine>> ResolveReceivedOrderLineAsync(
        GoodsReceiptPOLineRequestDto request, DateTime documentDate, CancellationToken ct)
    {
        var r = await ResolveLineAsync(request.ItemCode, request.BatchNumber, request.SerialNumber,
            request.WarehouseCode, request.BinCode, request.Quantity,
            l => l.Uom ?? l.InventoryUom, ct,
            BatchResolver.FieldMap(request.BatchAttribute1, request.BatchAttribute2, request.BatchAttribute3,
                request.ManufacturingDate, request.AdmissionDate, request.ExpirationDate), documentDate);
        if (r.Refusal != null) return new Resolution<ReceivedOrderLine>(null, r.Refusal);
        var resolved = r.Value!;
        // Runs after the generic line resolution so the batch status rules apply to the batch that
        // line resolved.
        var b = await ResolveReceivedBatchAsync(resolved.Item, resolved.RequestedBatch, ct);
        if (b?.Refusal != null) return new Resolution<ReceivedOrderLine>(null, b.Refusal);

        // Matches the line to its purchase order line using the item's purchase item code and the
        // inventory per purchase packing UoM entry.
        var reference = await ResolvePurchaseOrderLineReferenceAsync(request.TargetBaseEntry, request.TargetBaseLine,
            resolved.Item.ItemCode,
            resolved.Item.PurchaseItemCode, resolved.Item.InventoryPerPurchasePackingUomEntry, resolved.Quantity, ct);
        if (reference.Refusal != null) return new Resolution<ReceivedOrderLine>(null, reference.Refusal);
        var order = reference.Value!;
        // A reference without vendor, document or line cannot be posted against, so it counts as
        // not found.
        if (order.CardCode == null || order.DocEntry == null || order.LineNumber == null)
            return new Resolution<ReceivedOrderLine>(null,
                Refuse("INVENTORY_TRANSACTIONS.REFUSED_PO_LINE_NOT_FOUND"));
        // A receipt dated before its order is refused; an order with no date passes this check.
        if (order.DocDate is { } orderDate && documentDate < orderDate)
            return new Resolution<ReceivedOrderLine>(null,
                Refuse("INVENTORY_TRANSACTIONS.REFUSED_POSTING_BEFORE_PO_DATE"));

        // Runs last so every earlier check uses the requested warehouse, while posting, bin
        // booking and QC orders use the routed one.
        var qcWhs = await ReceiptWarehouseAsync(resolved.Item.ItemCode, resolved.WarehouseCode, ct);
        if (qcWhs != resolved.WarehouseCode) { resolved = resolved with { WarehouseCode = qcWhs }; }

        return new Resolution<ReceivedOrderLine>(new ReceivedOrderLine(
            resolved, order.CardCode, order.DocEntry.Value, order.LineNumber.Value, b?.Value, request.AuthorizationNumber,
            order.VisualOrder, order.GrossPrice, order.UnitMsr, order.FreeText, order.Project, order.TaxCode,
            request.MasterSerialNumber, request.OrderQuantity,
            BatchResolver.NormalizeFields(request.BatchAttribute1, request.BatchAttribute2, request.BatchAttribute3,
                request.ManufacturingDate, request.AdmissionDate, request.ExpirationDate)));
    }

    /// <summary>
    /// QC Orders are created after the goods receipt is committed (failures are reported, not a cancelled posting).
    /// </summary>
    private async Task<QcOrderOutcome> CreatePurchaseReceiptQcOrdersAsync(
        int documentEntry, int? documentNumber, DateTime documentDate, IReadOnlyList<ReceivedOrderLine> received,
        string? currentUser)
    {
        // The QC lines take the possibly routed warehouse, plus the order's project and the
        // vendor.
        var lines = received.Select((line, index) => ToQcOrderLine(line.Line, index, line.Line.WarehouseCode) with
        {
            ProjectCode = line.Project,
            CardCode = line.CardCode
        }).ToList();
        var outcome = await CreateQcOrdersAsync("W",
            documentEntry, documentNumber, documentDate, lines, currentUser);
        try
        {
            // Batch statuses are set only after QC creation, because they depend on its outcome.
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
