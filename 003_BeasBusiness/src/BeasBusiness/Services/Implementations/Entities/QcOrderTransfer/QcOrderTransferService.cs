using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderBatchWarehouse;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer;

/// <summary>
/// QC Order transfer — service layer implementation.
///
/// The requested lines are validated against the QC order and resolved to their target
/// warehouse and bin; each document type is then posted to SAP B1 through the Service Layer
/// (<c>InventoryGenExits</c>, purchase returns, <c>StockTransfers</c>,
/// <c>InventoryTransferRequests</c>). Once the whole planned quantity has left QC, the
/// order's material transfer is marked as booked.
/// </summary>
public partial class QcOrderTransferService : IQcOrderTransferRepository
{
    /// <summary>
    /// SAP B1 object-type codes: OIGE 60, OIGN 59.
    /// </summary>
    private const int GoodsIssueObjectType = 60;
    private const int GoodsReceiptObjectType = 59;
    private const string BatchOrderBaseType = "B";

    private readonly BeasDbContext beasContext;
    private readonly ISapServiceLayerClient sapClient;
    private readonly IQcOrderBatchWarehousesRepository batchWarehousesService;
    private readonly IBeasBinBookingRepository binBooking;
    private readonly TenantProvider tenantProvider;
    private readonly ISystemSettingsRepository? settings;
    private readonly ISapItemPriceService? itemPrices;

    /// <summary>Tenant setting for the issue price of a transfer out of QC: <c>U</c> = the
    /// warehouse stock price, <c>E</c> = the last purchase price.</summary>
    private const string IssuePriceSetting = "prd_issueprice";
    private const string IssuePriceByWarehouse = "U";
    private const string LastPurchasePrice = "E";

    /// <summary>
    /// BEAS bin type of a warehouse whose bins are not managed by BEAS.
    /// </summary>
    private const string NoBeasBinType = "0";

    /// <summary>Maximum length of a distribution number.</summary>
    private const int MaxDistNumberLength = 36;

    /// <summary>Origin of the documents posted by this application.</summary>
    private const string AppOrigin = "BeasWeb";

    public QcOrderTransferService(BeasDbContext beasContext, ISapServiceLayerClient sapClient, IQcOrderBatchWarehousesRepository batchWarehousesService, IBeasBinBookingRepository binBooking, TenantProvider tenantProvider, ISystemSettingsRepository? settings = null, ISapItemPriceService? itemPrices = null)
    {
        this.beasContext = beasContext;
        this.sapClient = sapClient;
        this.batchWarehousesService = batchWarehousesService;
        this.binBooking = binBooking;
        this.tenantProvider = tenantProvider;
        this.settings = settings;
        this.itemPrices = itemPrices;
    }

    /// <inheritdoc />
    public async Task<QcOrderTransferResultDto> TransferAsync(int docEntry, QcOrderTransferRequestDto request)
    {
        var result = await TransferDocumentAsync(docEntry, new QcOrderTransferDocumentRequestDto
        {
            PostingDate = request.PostingDate,
            Remarks = request.Remarks,
            Lines = [new QcOrderTransferLineRequestDto
            {
                DocumentType = request.DocumentType,
                Rejected = request.Rejected,
                Quantity = request.Quantity,
                ToWarehouse = request.ToWarehouse,
            }],
        });
        // The single-line call returns the first created document. StockTransferDocEntry is 0 when
        // no document was created.
        return new QcOrderTransferResultDto
        {
            StockTransferDocEntry = result.Documents.FirstOrDefault()?.DocEntry ?? 0,
            TransferredQuantity = result.TransferredQuantity,
            MaterialTransfer = result.MaterialTransfer,
        };
    }

    /// <inheritdoc />
    public async Task<QcOrderTransferDocumentResultDto> TransferDocumentAsync(int docEntry, QcOrderTransferDocumentRequestDto request)
    {
        // One transfer per QC order at a time — a second, concurrent transfer would work on
        // the same committed stock and could over-post the batch.
        // Released on every exit path (refusals included) by the using block.
        using (await QcOrderTransferGate.TryEnterAsync(tenantProvider.GetTenantId(), docEntry)
            ?? throw new InvalidOperationException($"Another transfer of QC Order '{docEntry}' is still running; try again when it has finished."))
        {
            // The gate is held across the whole posting and the recheck that follows. A refusal
            // throws before any order data is read.
            return await PostTransferAsync(docEntry, request);
        }
    }

    /// <inheritdoc />
    public async Task<QcOrderTransferBookingDto> BookFinishedTransferAsync(int docEntry)
    {
        // The same per-order gate as TransferDocumentAsync: the recheck and the booking run
        // where no transfer is concurrently posting the order.
        using (await QcOrderTransferGate.TryEnterAsync(tenantProvider.GetTenantId(), docEntry)
            ?? throw new InvalidOperationException($"Another transfer of QC Order '{docEntry}' is still running; try again when it has finished."))
        {
            var order = await beasContext.QcOrders.FirstOrDefaultAsync(x => x.DocEntry == docEntry)
                ?? throw new EntityNotFoundException("QC_ORDER", docEntry);
            var booked = false;
            // Booking happens only for an open batch order that still requires a transfer. In
            // every other state the current value is returned with Booked = false.
            if (order.MaterialTransfer == (int)QcOrderMaterialTransfer.TransferRequired && order.ClosedFlag != QcOrderClosedFlag.Closed && IsBatchOrder(order))
            {
                // Re-checked from the loaded lines: whole-batch stock covering the order
                // quantity books the order exactly as the full transfer flow does.
                var loaded = await LoadLinesAsync(order);
                // Total > 0 keeps an order from being booked when nothing has left QC yet, even if
                // the completion test would pass on zero.
                if (loaded.WholeBatch && loaded.Totals.Total > 0 && loaded.Complete(order.Quantity ?? 0))
                {
                    order.MaterialTransfer = (int)QcOrderMaterialTransfer.Transferred;
                    await beasContext.SaveChangesAsync();
                    booked = true;
                }
            }
            // A null MaterialTransfer is reported as 0.
            return new QcOrderTransferBookingDto { Booked = booked, MaterialTransfer = order.MaterialTransfer ?? 0 };
        }
    }

    private async Task<QcOrderTransferDocumentResultDto> PostTransferAsync(int docEntry, QcOrderTransferDocumentRequestDto request)
    {
        var order = await beasContext.QcOrders.FirstOrDefaultAsync(x => x.DocEntry == docEntry)
            ?? throw new EntityNotFoundException("QC_ORDER", docEntry);
        // Order checks run before any line is looked at, so a closed or already booked order is
        // refused whatever the request holds.
        if (order.ClosedFlag == QcOrderClosedFlag.Closed)
        {
            throw new InvalidOperationException($"QC Order '{docEntry}' is closed.");
        }
        if (order.MaterialTransfer == (int)QcOrderMaterialTransfer.Transferred)
        {
            throw new InvalidOperationException($"The material transfer for QC Order '{docEntry}' is already booked.");
        }
        if (order.MaterialTransfer != (int)QcOrderMaterialTransfer.TransferRequired)
        {
            throw new InvalidOperationException($"QC Order '{docEntry}' does not require a material transfer.");
        }

        // The column is plain CHAR, so the trailing padding goes explicitly.
        var sourceWarehouse = (order.OriginalWarehouse ?? "").TrimEnd();
        if (sourceWarehouse == "")
        {
            throw new InvalidOperationException($"QC Order '{docEntry}' has no source warehouse (WhsCode_ORG).");
        }
        if (request.Lines.Count == 0)
        {
            throw new ArgumentException("At least one line is required.");
        }

        // A null order quantity counts as 0 planned.
        var planned = order.Quantity ?? 0m;
        // Lines carrying batch / serial numbers come from the page and are checked per
        // batch / serial; without them the order's batch is the source of every line.
        var pageLines = request.Lines.Any(l => l.DistNumber != null);
        // Per-line data is loaded when page lines must be matched or the order is a batch order.
        // Otherwise only the totals are needed for the remaining-quantity check.
        var loaded = pageLines || IsBatchOrder(order)
            ? await LoadLinesAsync(order)
            : await TotalsOnlyAsync(docEntry);
        // Null when page lines are used. The else branch below, the only reader of orderBatch,
        // runs only in that other case.
        var orderBatch = pageLines ? null : OrderBatchSource(order, sourceWarehouse);

        var lines = new List<ResolvedLine>();
        if (pageLines)
        {
            // The open amount is per batch / serial — all lines of one together.
            var takenFromLine = new Dictionary<QcOrderTransferLineDto, decimal>();
            for (var i = 0; i < request.Lines.Count; i++)
            {
                // Lines are numbered from 1 only when there are several. A single line gets 0.
                var ln = request.Lines.Count > 1 ? i + 1 : 0;
                var requested = request.Lines[i];
                var source = loaded.Lines.FirstOrDefault(l =>
                    l.DistNumber == (requested.DistNumber ?? "").Trim() && l.FromWarehouse == (requested.FromWarehouse ?? "").Trim())
                    ?? throw new ArgumentException($"{LinePrefix(ln)}Batch / serial '{requested.DistNumber}' in warehouse '{requested.FromWarehouse}' is not a line of this QC order.");
                // Quantities add up per source line across all requested lines. For example, open
                // 10 with requests of 6 and 5 on the same batch fails on the second line at 11.
                var taken = takenFromLine.GetValueOrDefault(source) + requested.Quantity;
                if (taken > source.OpenQuantity)
                {
                    throw new ArgumentException($"{LinePrefix(ln)}Quantity must be at most {source.OpenQuantity} (the line's open quantity, for all lines of batch / serial '{source.DistNumber}' together).");
                }
                takenFromLine[source] = taken;
                // Each line resolves against its own matched batch / serial and warehouse rather
                // than the order's batch.
                lines.Add(await ResolveLineAsync(order, new LineSource(source.FromWarehouse, source.DistNumber, source.SysNumber, source.SerialManaged), requested, ln));
            }
        }
        else
        {
            foreach (var (requested, idx) in request.Lines.Select((r, i) => (r, i)))
            {
                lines.Add(await ResolveLineAsync(order, orderBatch!, requested, request.Lines.Count > 1 ? idx + 1 : 0));
            }
        }

        // The remaining planned quantity caps the lines; without page lines the stock in the
        // source warehouse caps them as well.
        var remaining = loaded.Remaining(planned);
        var stockCap = 0m;
        if (!pageLines)
        {
            // This is the sum over every batch-warehouse row of the order in the source warehouse.
            // With no rows it is 0, so any quantity is refused.
            stockCap = batchWarehousesService.Get(docEntry).Where(w => w.WhsCode == sourceWarehouse).Sum(w => w.Quantity);
        }
        // For example, 8 remaining with 5 in stock allows 5. Page lines are capped only by the
        // remaining quantity, since each was already capped by its line's open quantity.
        var available = pageLines ? remaining : Math.Min(remaining, stockCap);
        // The total of all lines is checked, not each line, so several small lines cannot add up
        // past the cap. Each line is already > 0 from ResolveLineAsync.
        if (lines.Sum(l => l.Quantity) > available)
        {
            throw new ArgumentException(loaded.WholeBatch
                ? $"Quantity must be greater than 0 and at most {available} (the batch's stock in '{sourceWarehouse}')."
                : $"Quantity must be greater than 0 and at most {available} (the remaining planned quantity, limited by the stock in '{sourceWarehouse}').");
        }

        // The dates go to SAP B1 as ISO dates. When they are null, the document fields are left
        // unset.
        var docDate = request.PostingDate?.ToString("yyyy-MM-dd");
        // Tax date: the document date, when given.
        var taxDate = request.DocumentDate?.ToString("yyyy-MM-dd");
        var remarks = string.IsNullOrWhiteSpace(request.Remarks) ? null : request.Remarks.Trim();
        var itemCode = order.ItemCode.TrimEnd();
        var vendor = (order.CardCode ?? "").TrimEnd();

        var result = new QcOrderTransferDocumentResultDto();
        // One document is posted per document type, in the fixed DocumentTypeOrder sequence. Types
        // with no lines are skipped.
        foreach (var documentType in DocumentTypeOrder)
        {
            var group = lines.Where(l => l.DocumentType == documentType).ToList();
            if (group.Count == 0)
            {
                continue;
            }
            try
            {
                // ChangeItem adds its own entries to result, so the shared DocEntry handling below
                // is skipped.
                if (documentType == "ChangeItem")
                {
                    await PostChangeItemAsync(group, itemCode, docEntry, docDate, taxDate, remarks, result);
                    continue;
                }

                JsonDocument created = documentType switch
                {
                    "Issue" => await sapClient.PostAndReadAsync("InventoryGenExits", new SapGoodsIssueDto
                    {
                        DocDate = docDate,
                        TaxDate = taxDate,
                        Comments = remarks,
                        DocumentLines = group.Select(l => OutgoingLine(l, itemCode, docEntry)).ToList(),
                    }),
                    "PoReturn" => await PostPurchaseReturnAsync(order, group, itemCode, docEntry, vendor, docDate, taxDate, remarks),
                    _ => await sapClient.PostAndReadAsync(
                        documentType == "TransferRequest" ? "InventoryTransferRequests" : "StockTransfers",
                        new SapStockTransferDto
                        {
                            FromWarehouse = group[0].Source.FromWarehouse,
                            ToWarehouse = group[0].TargetWarehouse,
                            DocDate = docDate,
                            TaxDate = taxDate,
                            Comments = remarks,
                            StockTransferLines = group.Select(l => TransferLine(l, itemCode, docEntry)).ToList(),
                        }),
                };
                // The response JsonDocument is disposed once DocEntry and DocNum are read.
                using (created)
                {
                    // A response without DocEntry is recorded as 0.
                    var transferDocEntry = ReadInt(created, "DocEntry") ?? 0;
                    result.Documents.Add(new QcOrderTransferCreatedDocumentDto
                    {
                        DocumentType = documentType,
                        ObjectType = ObjectTypes[documentType],
                        DocEntry = transferDocEntry,
                        DocNum = ReadInt(created, "DocNum"),
                    });
                    // Only stock transfers book BEAS bins. Bin errors are collected and returned
                    // without stopping the remaining types.
                    if (documentType == "Transfer")
                    {
                        // Book the BEAS bins of the target lines after the post.
                        result.BinBookingErrors.AddRange(await BookBeasTargetBinsAsync(ObjectTypes["Transfer"], transferDocEntry, group));
                    }
                }
            }
            catch (Exception ex) when (result.Documents.Count > 0 && ex is not OperationCanceledException)
            {
                // Documents of earlier types already exist in SAP B1 — returning them with the
                // error lets the caller retry only the rest.
                result.Error = ex.Message;
                result.FailedDocumentType = documentType;
                break;
            }
        }

        // The remaining quantity is recomputed from the database rather than decremented.
        var after = loaded.WholeBatch
            ? await LoadLinesAsync(order)
            : await TotalsOnlyAsync(docEntry);
        // Completion is tested even after a partial failure, so documents that did post can still
        // complete the order.
        if (after.Complete(planned))
        {
            order.MaterialTransfer = (int)QcOrderMaterialTransfer.Transferred;
            await beasContext.SaveChangesAsync();
        }
        result.TransferredQuantity = after.Totals.Total;
        // A null value is reported as TransferRequired.
        result.MaterialTransfer = order.MaterialTransfer ?? (int)QcOrderMaterialTransfer.TransferRequired;
        return result;
    }

    /// <summary>Validates one requested line against the order and resolves its target —
    /// warehouse and optional bin.</summary>
    private async Task<ResolvedLine> ResolveLineAsync(QcOrderDB order, LineSource source, QcOrderTransferLineRequestDto line, int lineNumber)
    {
        // The match ignores case, but the canonical spelling from DocumentTypeOrder is what is
        // stored and later compared with ==.
        var documentType = DocumentTypeOrder.FirstOrDefault(t => string.Equals(t, line.DocumentType, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException($"Unknown document type '{line.DocumentType}' — expected 'Transfer', 'Issue', 'ChangeItem', 'PoReturn' or 'TransferRequest'.");

        var prefix = LinePrefix(lineNumber);
        if (line.Quantity <= 0)
        {
            throw new ArgumentException($"{prefix}Quantity must be greater than 0.");
        }
        // A purchase return needs a goods receipt PO as the order's origin and a vendor.
        if (documentType == "PoReturn")
        {
            // BaseType "20" marks a goods receipt PO origin. Both PoReturn checks run per line,
            // before any posting.
            if ((order.BaseType ?? "").Trim() != "20")
            {
                throw new InvalidOperationException($"QC Order '{order.DocEntry}' was not created from a goods receipt PO — a purchase return is not possible.");
            }
            if ((order.CardCode ?? "").TrimEnd() == "")
            {
                throw new InvalidOperationException($"QC Order '{order.DocEntry}' has no vendor (CardCode) for the purchase return.");
            }
        }

        // QB is the base type for rejected quantity and QC for accepted quantity.
        var baseType = line.Rejected ? "QB" : "QC";
        var change = documentType == "ChangeItem"
            ? await ResolveChangeTargetAsync(line, prefix)
            : null;
        // The change target is attached after the warehouse resolution. It stays null for every
        // type but ChangeItem.
        return await ResolveTargetAsync(documentType, baseType, source, line, prefix) with { Change = change };
    }

    private async Task<ResolvedLine> ResolveTargetAsync(string documentType, string baseType, LineSource source, QcOrderTransferLineRequestDto line, string prefix)
    {
        var fromWarehouse = source.FromWarehouse;
        // Outgoing postings have no target warehouse.
        if (documentType == "Issue" || documentType == "PoReturn")
        {
            // The empty string stands for no target warehouse. No bin is resolved for these types.
            return new ResolvedLine(documentType, baseType, line.Quantity, "", null, source);
        }

        var targetWarehouse = (line.ToWarehouse ?? "").Trim();
        if (targetWarehouse == "")
        {
            throw new ArgumentException($"{prefix}A target warehouse is required.");
        }
        // ChangeItem may keep the stock in the same warehouse. Every other type with a target must
        // move it elsewhere.
        if (documentType != "ChangeItem" && targetWarehouse == fromWarehouse)
        {
            throw new ArgumentException($"{prefix}The target warehouse cannot be identical to the source warehouse.");
        }
        // A target warehouse is bin-managed either by SAP (OWHS.BinActivated = 'Y') or by
        // BEAS itself (a BEAS warehouse row with a bin type).
        var target = await beasContext.Warehouses.AsNoTracking().FirstOrDefaultAsync(w => w.WhsCode == targetWarehouse)
            ?? throw new ArgumentException($"{prefix}Target warehouse '{targetWarehouse}' does not exist.");
        var sapBins = target.BinActivated == "Y";
        // A null bin type counts as "0" and an empty one as no BEAS bins. SAP bin management takes
        // precedence, so the BEAS lookup is skipped when BinActivated is "Y".
        var beasBins = !sapBins && await beasContext.BeasWarehouses.AsNoTracking().AnyAsync(b => b.WhsCode == target.WhsCode && (b.BinType ?? NoBeasBinType) != NoBeasBinType && (b.BinType ?? "") != "");
        if (!sapBins && !beasBins)
        {
            // Plain warehouse — no bin is used.
            return new ResolvedLine(documentType, baseType, line.Quantity, target.WhsCode, null, source);
        }
        // This check comes after the plain-warehouse return, so transfer requests are refused only
        // for bin-managed targets.
        if (documentType == "TransferRequest")
        {
            throw new ArgumentException($"{prefix}Target warehouse '{targetWarehouse}' is bin-managed, which is not supported for transfer requests.");
        }
        var binCode = (line.ToBinCode ?? "").Trim();
        if (binCode == "")
        {
            throw new ArgumentException($"{prefix}Target warehouse '{targetWarehouse}' is bin-managed — a bin location is required.");
        }
        if (beasBins)
        {
            // BEAS manages this warehouse's bins itself — no SAP bin record, no OBIN lookup.
            if (!await beasContext.BeasBinLocations.AsNoTracking().AnyAsync(b => b.WhsCode == target.WhsCode && b.BinCode == binCode))
            {
                throw new ArgumentException($"{prefix}Bin location '{binCode}' does not exist in warehouse '{targetWarehouse}'.");
            }
            // A BEAS bin is carried as its code with a null AbsEntry. The bin booking after the
            // transfer is what uses it.
            return new ResolvedLine(documentType, baseType, line.Quantity, target.WhsCode, null, source, binCode);
        }
        // Disabled SAP bins are not accepted.
        var absEntry = await beasContext.BinLocations.AsNoTracking()
            .Where(b => b.WhsCode == target.WhsCode && b.BinCode == binCode && (b.Disabled ?? "N") != "Y")
            .Select(b => (int?)b.AbsEntry)
            .FirstOrDefaultAsync();
        if (absEntry is null)
        {
            throw new ArgumentException($"{prefix}Bin location '{binCode}' does not exist in warehouse '{targetWarehouse}'.");
        }
        return new ResolvedLine(documentType, baseType, line.Quantity, target.WhsCode, absEntry, source);
    }

    /// <summary>Resolve and validate the target item and number of a changed line: the
    /// item must exist and be an inventory item; a batch- or serial-managed item needs a
    /// target number no longer than the allowed length, and a serial moves one piece.</summary>
    private async Task<ChangeTarget> ResolveChangeTargetAsync(QcOrderTransferLineRequestDto line, string prefix) {
        // A missing or all-blank item code is treated as absent, so whitespace alone never reaches
        // the lookup.
        string toItem = (line.ToItemCode ?? "").Trim();
        if (toItem == "") {
            throw new ArgumentException(prefix + "A target item is required.");
        }
        var item = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == toItem)
            .Select(i => new { i.ItemCode, i.ManageBatchNumbers, i.ManageSerialNumbers, i.InventoryItem })
            .FirstOrDefaultAsync();
        if (item is null) {
            throw new ArgumentException(prefix + "Target item '" + toItem + "' does not exist.");
        }
        // Only an explicit "N" rejects the item; any other flag value, including null, passes as
        // an inventory item.
        if (item.InventoryItem == "N") {
            throw new ArgumentException(prefix + "Target item '" + toItem + "' is not an inventory item.");
        }
        bool managesBatches = item.ManageBatchNumbers == "Y";
        bool managesSerials = item.ManageSerialNumbers == "Y";
        bool managed = managesBatches || managesSerials;
        string toNumber = (line.ToBatchNumber ?? "").Trim();
        // When an item is flagged for both, serial rules win: messages say "serial" and the
        // quantity must be 1.
        string kind = managesSerials ? "serial" : "batch";
        if (managed && toNumber == "") {
            throw new ArgumentException($"{prefix}Target item '{toItem}' is managed by {kind} numbers — a target {kind} number is required.");
        }
        // The length is checked after trimming, so surrounding spaces do not count.
        if (managed && toNumber.Length > MaxDistNumberLength) {
            throw new ArgumentException($"{prefix}The target {kind} number '{toNumber}' is longer than {MaxDistNumberLength} characters.");
        }
        if (managesSerials && line.Quantity != 1m) {
            throw new ArgumentException(prefix + "A serial number is one piece — the quantity must be 1.");
        }
        // The item code is right-trimmed because the stored code may carry trailing padding; an
        // unmanaged item always gets an empty number, so any number sent for it is dropped.
        return new ChangeTarget(item.ItemCode.TrimEnd(), managed ? toNumber : "", managesBatches, managesSerials);
    }
}
