/*
 * Posts stock transfers to SAP and, once a document is posted, creates its qc orders and sets the
 * SAP status of the batches involved. The two public entry points turn their requests into a
 * header, an origin and a line list. PostStockTransferAsync then runs a chain of checks, builds
 * and posts the document, books the bins and calls CreateQcOrdersAsync. CreateQcOrdersAsync
 * returns a QcOrderOutcome, which records which lines are held for inspection and which were
 * decided by a closed order; SetPurchaseReceiptBatchStatusAsync uses those sets to choose a
 * status. Both batch-status paths end in SetBatchStatusAsync, which returns an HTTP failure as a
 * line error instead of throwing it.
 */
using BeasBusiness.Mappings.Entities.QcOrder;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Net.Http;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions
{
    public partial class InventoryTransactionsService : IInventoryTransactionsRepository
    {
        /// <summary>
        /// Sets the SAP status of the posted receipt batches. Batches with a line under inspection take the
        /// status of the setting with quality test management, the others the one without it. A batch whose
        /// lines were decided by a closed order and none is under inspection is left as it is, as is every
        /// batch whose setting is empty or "S".
        /// </summary>
        private async Task<List<InventoryTransactionQcOrderErrorDto>> SetPurchaseReceiptBatchStatusAsync(
            IReadOnlyList<QcOrderInventoryDocumentLine> lines, QcOrderOutcome outcome)
        {
            // Lines without a batch number play no part; when none remain, no settings are read at
            // all.
            var batchLines = lines.Where(l => l.BatchNumber != null).ToList();
            if (batchLines.Count == 0)
                return new List<InventoryTransactionQcOrderErrorDto>();

            // Both settings are loaded in one call before the loop, so every batch group reads
            // from the same map.
            var setup = await systemSettings.GetMapAsync(new[]
            {
                ReceiptBatchStatusWithoutQcSetting,
                ReceiptBatchStatusWithQcSetting,
            });
            var errors = new List<InventoryTransactionQcOrderErrorDto>();

            foreach (var grouping in batchLines.GroupBy(l => (l.ItemCode, l.BatchNumber)))
            {
                bool underInspection = grouping.Any(l => outcome.LinesUnderInspection.Contains(l.LineNum));
                // A batch is skipped only when none of its lines is under inspection and at least
                // one was decided by a closed order.
                if (!underInspection && grouping.Any(l => outcome.LinesDecidedByClosedOrder.Contains(l.LineNum)))
                    continue;
                // A missing key or a null value becomes an empty string, and trimming makes a
                // blank value count as empty too.
                string status = (setup.GetValueOrDefault(
                    underInspection ? ReceiptBatchStatusWithQcSetting : ReceiptBatchStatusWithoutQcSetting)
                    ?? string.Empty).Trim();
                // The standard status is compared ignoring case, so a lowercase spelling of it is
                // skipped as well.
                if (status != "" && !status.Equals(StandardBatchStatus, StringComparison.OrdinalIgnoreCase))
                {
                    // The error is reported against the group's first line; SetBatchStatusAsync
                    // adds one to that number for display.
                    var error = await SetBatchStatusAsync(grouping.Key.ItemCode, grouping.Key.BatchNumber, status, grouping.First().LineNum);
                    if (error != null)
                        errors.Add(error);
                }
            }

            return errors;
        }

        /// <summary>
        /// The delivery note line for a receipt against a purchase order line. Expiry and admission dates
        /// are only sent for a batch that is new.
        /// </summary>
        private static SapPurchaseDeliveryNoteLineDto BuildReceivedOrderLine(ReceivedOrderLine received, int lineNum)
        {
            var line = received.Line;
            // For a new batch the admission date is always sent, but the expiry date stays null
            // when the received line has none.
            string? expiryDate = received.NewBatch ? received.ExpiryDate?.ToString("yyyy-MM-dd") : null;
            string? admissionDate = received.NewBatch ? received.AdmissionDate.ToString("yyyy-MM-dd") : null;

            // The line quantity comes from OrderQuantity, while the batch, serial and bin entries
            // below use line.Quantity, so the two values are not assumed to be equal.
            var documentLine = new SapPurchaseDeliveryNoteLineDto
            {
                LineNum = lineNum,
                BaseType = PurchaseOrderObjectType,
                BaseEntry = received.PurchaseOrderEntry,
                BaseLine = received.PurchaseOrderLine,
                ItemDescription = line.ItemDescription,
                Quantity = received.OrderQuantity,
                WarehouseCode = line.WarehouseCode,
                U_beas_ver = line.Version,
            };
            // A line can carry both a batch entry and a serial entry when it has a batch number
            // and is serial managed.
            if (line.BatchNumber != null)
            {
                documentLine.BatchNumbers.Add(new SapDocumentBatchNumberDto
                {
                    BatchNumber = line.BatchNumber,
                    Quantity = line.Quantity,
                    ExpiryDate = expiryDate,
                    AddmisionDate = admissionDate,
                    U_beas_ver = line.Version,
                });
            }
            if (line.SerialManaged)
            {
                documentLine.SerialNumbers.Add(new SapDocumentSerialNumberDto
                {
                    InternalSerialNumber = line.SerialNumber,
                    Quantity = line.Quantity,
                    ExpiryDate = expiryDate,
                    U_beas_ver = line.Version,
                });
            }
            // The bin allocation refers back to this line through lineNum;
            // SerialAndBatchNumbersBaseLine points at entry 0 of the batch or serial list, or is
            // -1 when HasBatchOrSerial finds neither.
            if (line.BinAbsEntry.HasValue)
            {
                documentLine.DocumentLinesBinAllocations.Add(new SapDocumentBinAllocationDto
                {
                    BinAbsEntry = line.BinAbsEntry.Value,
                    Quantity = line.Quantity,
                    BaseLineNumber = lineNum,
                    SerialAndBatchNumbersBaseLine = HasBatchOrSerial(line) ? 0 : -1,
                });
            }
            return documentLine;
        }

        /// <summary>
        /// Creates the qc orders for the posted document. Failures are returned as errors instead of failing
        /// the already posted movement; when the creation fails as a whole, every line is held for inspection.
        /// </summary>
        private async Task<QcOrderOutcome> CreateQcOrdersAsync(
            string orderType, int documentEntry, int? documentNumber, DateTime documentDate,
            IReadOnlyList<QcOrderInventoryDocumentLine> lines, string currentUser)
        {
            try
            {
                var result = await qcOrderCreation.CreateFromInventoryDocumentAsync(
                    new QcOrderFromInventoryDocumentRequest(orderType, documentEntry, documentNumber, documentDate, lines), currentUser);
                var errors = result.Failures
                    .Select(f => new InventoryTransactionQcOrderErrorDto { LineNumber = f.LineNum + 1, Message = f.Message })
                    .ToList();
                // Batch statuses are set here only for order type "E"; stock transfers pass "T"
                // and skip this step.
                if (orderType == "E")
                    errors.AddRange(await SetWorkOrderBatchStatusAsync(result.Created, lines));

                // Each error is logged, including the batch status errors just added, before the
                // outcome is returned.
                foreach (var error in errors)
                    logger.LogWarning("QC order for line {LineNumber} of DocEntry {DocumentEntry} not created: {Message}", error.LineNumber, documentEntry, error.Message);

                return new QcOrderOutcome(
                    result.Created.Select(c => c.ChargeId).ToList(),
                    errors,
                    LinesHeldForInspection(result),
                    result.LinesDecidedByClosedOrder.ToHashSet());
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Cancellation still propagates. Any other exception, including one from
                // SetWorkOrderBatchStatusAsync that is not an HTTP failure, yields a single error
                // with line number 0. Every line is then treated as held for inspection, and no
                // line as decided by a closed order.
                logger.LogError(ex, "QC orders for DocEntry {DocumentEntry} could not be created", documentEntry);
                return new QcOrderOutcome(
                    new List<string>(),
                    new List<InventoryTransactionQcOrderErrorDto> { new() { LineNumber = 0, Message = ex.Message } },
                    lines.Select(l => l.LineNum).ToHashSet(),
                    new HashSet<int>());
            }
        }

        /// <summary>
        /// The lines that got a qc order, already had one, or whose qc order could not be created.
        /// </summary>
        private static HashSet<int> LinesHeldForInspection(QcOrderFromInventoryDocumentResult result)
        {
            // The hash set merges the three sources, so a line that appears both among the created
            // orders and among the failures is counted once.
            return result.Created.Select(c => c.LineNum)
                .Concat(result.LinesWithExistingOrder)
                .Concat(result.Failures.Select(f => f.LineNum))
                .ToHashSet();
        }

        /// <summary>
        /// Sets the SAP status of the batches whose qc order was created from a work order receipt, per the
        /// work order batch status setting. Nothing is set while the setting is empty.
        /// </summary>
        private async Task<List<InventoryTransactionQcOrderErrorDto>> SetWorkOrderBatchStatusAsync(
            IReadOnlyList<QcOrderCreatedFromDocument> created, IReadOnlyList<QcOrderInventoryDocumentLine> lines)
        {
            // A missing or blank setting is treated as empty once it is trimmed.
            var setting = ((await systemSettings.GetMapAsync(new[] { WorkOrderBatchStatusSetting }))
                .GetValueOrDefault(WorkOrderBatchStatusSetting) ?? string.Empty).Trim();
            if (setting == "")
                return new List<InventoryTransactionQcOrderErrorDto>();

            var errors = new List<InventoryTransactionQcOrderErrorDto>();
            // Only created orders with a batch are handled, and DistinctBy keeps the first order
            // per line. Two different lines that share a batch therefore still set its status
            // twice.
            foreach (var order in created.Where(c => c.BatchNumber != null).DistinctBy(c => c.LineNum))
            {
                // First throws when no input line has the order's LineNum, so every created order
                // must refer to one of the lines passed in.
                var itemCode = lines.First(l => l.LineNum == order.LineNum).ItemCode;
                var error = await SetBatchStatusAsync(itemCode, order.BatchNumber, setting, order.LineNum);
                if (error != null)
                    errors.Add(error);
            }
            return errors;
        }

        /// <summary>
        /// Sets the SAP status of one batch from a stored batch status setting; an unknown setting falls back
        /// to released ("1"). A batch that is not found is skipped.
        /// </summary>
        private async Task<InventoryTransactionQcOrderErrorDto?> SetBatchStatusAsync(string itemCode, string batchNumber, string setting, int lineNum)
        {
            var sapStatus = QcOrderBatchMapper.ToSapStatus(BatchStatusBySetting.GetValueOrDefault(setting) ?? BatchStatusBySetting["1"]);
            // The lookup is read-only and matches on item code and DistNumber; the cast to int?
            // makes a missing batch come back as null rather than 0.
            var absEntry = await beasContext.BatchNumbers
                .AsNoTracking()
                .Where(b => b.ItemCode == itemCode && b.DistNumber == batchNumber)
                .Select(b => (int?)b.AbsEntry)
                .FirstOrDefaultAsync();
            if (!absEntry.HasValue)
                return null;

            try
            {
                // The anonymous object sends only the Status property in the patch.
                await sapClient.PatchAsync($"BatchNumberDetails({absEntry})", new { Status = sapStatus });
                return null;
            }
            catch (HttpRequestException ex)
            {
                // Only HttpRequestException becomes a line error; any other exception propagates
                // to the caller.
                return new InventoryTransactionQcOrderErrorDto { LineNumber = lineNum + 1, Message = ex.Message };
            }
        }

        /// <summary>
        /// The warehouse is passed in separately; stock transfers pass the destination warehouse.
        /// The work order ids are null when the line has no work order, and the last argument is
        /// always null.
        /// </summary>
        private static QcOrderInventoryDocumentLine ToQcOrderLine(ResolvedLine line, int lineNum, string warehouseCode)
            => new QcOrderInventoryDocumentLine(
                lineNum, line.ItemCode, warehouseCode, line.Quantity, line.BatchNumber, line.Version, line.ProjectCode,
                line.WorkOrder?.WorkOrderId, line.WorkOrder?.PositionId, line.WorkOrder?.BomLineId, null);

        /// <summary>
        /// The single-item request becomes a one-line list; its header carries the entry reason and
        /// the user fields, or an empty dictionary when there are none.
        /// </summary>
        public Task<InventoryTransactionResultDto> CreateStockTransferAsync(StockTransferRequestDto request, string currentUser, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(request);

            var line = new StockTransferLineRequestDto
            {
                ItemCode = request.ItemCode,
                ItemDescription = request.ItemDescription,
                Version = request.Version,
                FromWarehouseCode = request.FromWarehouseCode,
                FromBinCode = request.FromBinCode,
                ToWarehouseCode = request.ToWarehouseCode,
                ToBinCode = request.ToBinCode,
                BatchNumber = request.BatchNumber,
                Quantity = request.Quantity,
                ProjectCode = request.ProjectCode,
                CostCenter = request.CostCenter,
                Notes = request.Notes,
            };
            var origin = new TransactionOrigin(request.TransactionType, request.WorkOrderId, request.WorkOrderPositionId, request.BomLineId);
            var header = new DocumentHeader(request.DocumentDate, request.Reference, request.EntryReason, request.UserFields ?? new Dictionary<string, string>());
            return PostStockTransferAsync(header, origin, [line], StockTransferScreen, currentUser, ct);
        }

        /// <summary>
        /// Unlike the single transfer, this header has no entry reason and no user fields. A null
        /// Lines list becomes empty, so RefuseHeader receives a count of 0.
        /// </summary>
        public Task<InventoryTransactionResultDto> CreateMultipleStockTransferAsync(MultipleStockTransferRequestDto request, string currentUser, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(request);

            var origin = new TransactionOrigin(request.TransactionType, request.WorkOrderId, request.WorkOrderPositionId, request.BomLineId);
            var header = new DocumentHeader(request.DocumentDate, request.Reference, null, null);
            return PostStockTransferAsync(header, origin, request.Lines ?? new List<StockTransferLineRequestDto>(), MultipleStockTransferScreen, currentUser, ct);
        }

        /// <summary>
        /// Posts one stock transfer for the given lines, then books the bins and creates the qc orders of the
        /// posted lines. Every refusal before the posting is returned as the result.
        /// </summary>
        private async Task<InventoryTransactionResultDto> PostStockTransferAsync(
            DocumentHeader header, TransactionOrigin origin, IReadOnlyList<StockTransferLineRequestDto> lines,
            string screen, string currentUser, CancellationToken ct)
        {
            // The header check receives the line count before any context or line is resolved.
            var refusal = RefuseHeader(header, lines.Count);
            if (refusal != null)
                return refusal;

            var context = await ResolveContextAsync(origin, ct);
            if (context.Refusal != null)
                return context.Refusal;
            var transaction = context.Value;

            // Each line is resolved against the same transaction context, and the first refusal is
            // returned in place of the resolved list.
            var resolution = await ResolveEachAsync<StockTransferLineRequestDto, ResolvedTransferLine>(
                lines, line => ResolveTransferLineAsync(line, transaction, ct));
            if (resolution.Refusal != null)
                return resolution.Refusal;
            var resolved = resolution.Value;
            var sources = resolved.Select(l => l.Source).ToList();
            var documentDate = DocumentDateOf(header);

            // The checks are chained with ??, so the first refusal wins and the later checks are
            // not run: closed period first, then duplicate serials, then reserved stock.
            refusal = await RefuseClosedPeriodAsync(documentDate, ct)
                ?? RefuseDuplicateSerials(sources)
                ?? await RefuseReservedStockAsync(sources, ct);
            if (refusal != null)
                return refusal;

            var (userFieldRefusal, userFields) = await ResolveUserFieldsAsync(UserFieldTables["StockTransfer"], header.UserFields, ct);
            if (userFieldRefusal != null)
                return userFieldRefusal;

            // The header warehouses are taken from the first resolved line, so at least one line
            // must remain at this point, or the indexing throws.
            var document = new SapInventoryTransferDto
            {
                UserFields = userFields,
                FromWarehouse = resolved[0].Source.WarehouseCode,
                ToWarehouse = resolved[0].ToWarehouse.Code,
                DocDate = documentDate.ToString("yyyy-MM-dd"),
                Reference2 = EmptyToNull(header.Reference),
                Comments = EmptyToNull(header.EntryReason),
                StockTransferLines = resolved
                    .Select((line, index) => BuildTransferLine(line.Source, line.ToWarehouse.Code, line.ToBin.AbsEntry, index, IsHana))
                    .ToList(),
            };
            StampOrigin(document, transaction.Type, screen);

            // TryPostToSapAsync reports its result as a tuple; only a null postRefusal means the
            // document was posted and documentEntry can be used.
            var (documentEntry, documentNumber, postRefusal) = await TryPostToSapAsync(
                StockTransferEntity, document, StockTransferDocument, sources.Select(line => line.ItemCode).ToList());
            if (postRefusal != null)
                return postRefusal;

            LogPosted(StockTransferDocument, screen, sources, documentEntry);
            // From here on nothing undoes the posting; bin booking errors and qc order errors are
            // collected and returned with the posted result.
            var binBookingErrors = await BookBeasBinsAsync(StockTransferObjectType, StockTransferDocument, documentEntry, TransferBinMovements(resolved));
            // Type "T" means no work order batch status is set. Each qc line is placed in its
            // destination warehouse with the same index used for the transfer line.
            var outcome = await CreateQcOrdersAsync(
                "T", documentEntry, documentNumber, documentDate,
                resolved.Select((line, index) => ToQcOrderLine(line.Source, index, line.ToWarehouse.Code)).ToList(),
                currentUser);
            return PostedResult(documentEntry, documentNumber, sources, binBookingErrors, outcome);
        }
    }
}
