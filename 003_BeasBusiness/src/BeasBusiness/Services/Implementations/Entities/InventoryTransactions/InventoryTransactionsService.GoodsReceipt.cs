using System.Data.Common;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Models.ProductionOrder;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.PostingPeriod;
using BeasBusiness.Models.GoodsReceiptPO;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Others.Shared;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.Globalization;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions
{
    /// <summary>Posts and reads manual inventory documents and their SAP Business One dependencies.</summary>
    public partial class InventoryTransactionsService : IInventoryTransactionsRepository
    {
        private void LogPosted(string document, string screen, IReadOnlyList<ResolvedLine> lines, int documentEntry)
        {
            logger.LogInformation(
                "Manual {Document} ({Screen}) of {LineCount} line(s), {Quantity} in total, posted as DocEntry {DocumentEntry}",
                document, screen, lines.Count, lines.Sum(l => l.Quantity), documentEntry);
        }

        private static InventoryTransactionResultDto PostedResult(
            int documentEntry,
            int? documentNumber,
            IReadOnlyList<ResolvedLine> lines,
            List<InventoryTransactionBinBookingErrorDto> binBookingErrors,
            QcOrderOutcome qcOrders = null)
        {
            // The result names a warehouse only when every line used the same one. Mixed
            // warehouses yield null.
            var warehouses = lines.Select(l => l.WarehouseCode).Distinct().ToArray();

            return new InventoryTransactionResultDto
            {
                Posted = true,
                DocumentEntry = documentEntry,
                DocumentNumber = documentNumber,
                Quantity = lines.Sum(l => l.Quantity),
                LineCount = lines.Count,
                WarehouseCode = warehouses.Length == 1 ? warehouses[0] : null,
                BinBookingErrors = binBookingErrors,
                QcOrders = qcOrders?.ChargeIds ?? new List<string>(),
                QcOrderErrors = qcOrders?.Errors ?? new List<InventoryTransactionQcOrderErrorDto>()
            };
        }

        /// <summary>Returns the BEAS batch key a line resolved, or the system number of the serial it names when it has none.</summary>
        private async Task<string> BeasBatchKeyAsync(ResolvedLine line)
        {
            // A line that already resolved a BEAS batch key keeps it. So does a line that is not
            // serial managed or names no serial. Only a serial line without a key falls through to
            // the registry lookup. The key must not be null, because its Length is read.
            if (line.BeasBatchKey.Length > 0 || !line.SerialManaged || line.SerialNumber == null)
                return line.BeasBatchKey;

            // DistNumber alone is unique per item, so the received serial matches exactly one registry row.
            var sysNumber = await beasContext.SerialNumbers.AsNoTracking()
                .Where(s => s.ItemCode == line.ItemCode && s.DistNumber == line.SerialNumber)
                .Select(s => s.SysNumber)
                .FirstOrDefaultAsync();

            // When no registry row matches, the result is an empty string rather than null, so
            // callers always get a string.
            return sysNumber?.ToString(CultureInfo.InvariantCulture) ?? "";
        }

        /// <summary>Records the app origin and free-form InventoryGenEntry columns that identify an inserted document in SAP Business One.</summary>
        private static void StampOrigin(ISapBeasOriginStamp document, string transactionType, string screen)
        {
            // The column holds 20 characters including the leading "#", so the version is cut to
            // 19. For example, a 25-character version keeps its first 19 characters, giving 20 in
            // total.
            document.U_beas_version = BeasCreatedMark + Truncate(AppVersion.Current, VersionMaxLength - BeasCreatedMark.Length);
            document.U_beas_station = Truncate(Environment.MachineName, StationMaxLength);
            document.U_beas_type = transactionType;
            document.U_beas_apporigin = AppOrigin;
            document.U_beas_apporigin2 = Truncate(screen, ScreenMaxLength);
        }

        /// <summary>Caps a string at its column width.</summary>
        private static string Truncate(string value, int maxLength)
        {
            // The value must not be null, since its Length is read. A value at or under the limit
            // is returned unchanged.
            return value.Length <= maxLength ? value : value[..maxLength];
        }

        /// <summary>Builds one inventory-document line from a fully resolved request line.</summary>
        private static SapInventoryDocumentLineDto BuildDocumentLine(
            ResolvedLine resolved,
            int lineNum,
            bool createsBatchesAndSerials,
            bool hana)
        {
            var line = resolved.WorkOrder;

            var document = new SapInventoryDocumentLineDto
            {
                LineNum = lineNum,
                ItemCode = resolved.ItemCode,
                ItemDescription = resolved.ItemDescription,
                Quantity = resolved.Quantity,
                WarehouseCode = resolved.WarehouseCode,
                ProjectCode = resolved.ProjectCode,
                CostingCode = resolved.CostCenter,
                Price = resolved.Price,
                UnitPrice = resolved.Price is > 0 ? resolved.Price : null,
                FreeText = resolved.Notes,
                U_beas_ver = resolved.Version
            };

            // HANA and SQL Server use different column names for the work-order link, so the
            // provider decides how it is written.
            SapWorkOrderLink.Apply(document, line?.WorkOrderId, line?.PositionId, line?.BomLineId, hana);

            // Only a line that creates a batch or serial carries its version onto the
            // batch or serial.
            var versionOnBatchRow = createsBatchesAndSerials ? resolved.Version : null;
            var newBatch = createsBatchesAndSerials ? resolved.NewBatch : null;
            // Dates go to SAP as yyyy-MM-dd strings. A missing date stays null.
            var expiryDate = newBatch?.ExpiryDate?.ToString("yyyy-MM-dd");

            // The batch a received batch-managed line must belong to, when it names one.
            if (resolved.BatchNumber != null)
            {
                document.BatchNumbers.Add(new SapDocumentBatchNumberDto
                {
                    BatchNumber = resolved.BatchNumber,
                    Quantity = resolved.Quantity,
                    ExpiryDate = expiryDate,
                    AddmisionDate = newBatch?.AdmissionDate.ToString("yyyy-MM-dd"),
                    ManufacturerSerialNumber = newBatch?.SupplierSerial,
                    InternalSerialNumber = newBatch?.InternalSerial,
                    ManufacturingDate = newBatch?.ManufacturingDate?.ToString("yyyy-MM-dd"),
                    U_beas_ver = versionOnBatchRow
                });
            }

            // A serialized line adds the serial it resolved to, or the one a receipt creates.
            if (resolved.SerialManaged)
            {
                // A receipt names the new serial by its number and dates. Any other document
                // refers to the existing serial by its system number.
                document.SerialNumbers.Add(createsBatchesAndSerials
                    ? new SapDocumentSerialNumberDto
                    {
                        // A receipt identifies the serial by its number, not its registry row.
                        InternalSerialNumber = resolved.SerialNumber,
                        Quantity = resolved.Quantity,
                        ExpiryDate = expiryDate,
                        U_beas_ver = versionOnBatchRow,
                        ManufacturerSerialNumber = newBatch?.SupplierSerial,
                        BatchID = newBatch?.InternalSerial,
                        ManufactureDate = newBatch?.ManufacturingDate?.ToString("yyyy-MM-dd"),
                        ReceptionDate = newBatch?.AdmissionDate.ToString("yyyy-MM-dd")
                    }
                    : new SapDocumentSerialNumberDto
                    {
                        SystemSerialNumber = resolved.SysNumber,
                        Quantity = resolved.Quantity
                    });
            }

            if (resolved.BinAbsEntry is int binAbsEntry)
            {
                document.DocumentLinesBinAllocations.Add(new SapDocumentBinAllocationDto
                {
                    BinAbsEntry = binAbsEntry,
                    Quantity = resolved.Quantity,
                    BaseLineNumber = lineNum,
                    SerialAndBatchNumbersBaseLine = HasBatchOrSerial(resolved) ? 0 : -1
                });
            }

            return document;
        }

        private static bool HasBatchOrSerial(ResolvedLine line)
        {
            return line.BatchNumber != null || line.SerialManaged;
        }

        public Task<InventoryTransactionResultDto> CreateGoodsReceiptAsync(
            GoodsReceiptRequestDto request, string currentUser, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(request);

            var line = new GoodsReceiptLineRequestDto
            {
                ItemCode = request.ItemCode,
                ItemDescription = request.ItemDescription,
                Version = request.Version,
                WarehouseCode = request.WarehouseCode,
                BinCode = request.BinCode,
                BatchNumber = request.BatchNumber,
                Quantity = request.Quantity,
                Price = request.Price,
                ProjectCode = request.ProjectCode,
                CostCenter = request.CostCenter,
                Notes = request.Notes,
                SupplierSerial = request.SupplierSerial,
                InternalSerial = request.InternalSerial,
                ManufacturingDate = request.ManufacturingDate,
                AdmissionDate = request.AdmissionDate,
                ExpiryDate = request.ExpiryDate
            };

            var origin = new TransactionOrigin(
                request.TransactionType,
                request.WorkOrderId,
                request.WorkOrderPositionId,
                request.BomLineId);

            var header = new DocumentHeader(request.DocumentDate, request.Reference, request.EntryReason, request.UserFields ?? new Dictionary<string, string>());

            // The single-line receipt is posted as a one-line list through the same path as the
            // multi-line one.
            return PostGoodsReceiptAsync(header, origin, [line], GoodsReceiptScreen, currentUser, ct);
        }

        public Task<InventoryTransactionResultDto> CreateMultipleGoodsReceiptAsync(
            MultipleGoodsReceiptRequestDto request, string currentUser, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(request);

            var origin = new TransactionOrigin(
                request.TransactionType,
                request.WorkOrderId,
                request.WorkOrderPositionId,
                request.BomLineId);

            // The multi-line entry point sends no entry reason and no user fields in its header.
            var header = new DocumentHeader(request.DocumentDate, request.Reference, null, null);

            // A missing line list becomes empty, so the header check sees a count of zero.
            return PostGoodsReceiptAsync(header, origin, request.Lines ?? [], MultipleGoodsReceiptScreen, currentUser, ct);
        }

        private async Task<InventoryTransactionResultDto> PostGoodsReceiptAsync(
            DocumentHeader header,
            TransactionOrigin origin,
            IReadOnlyList<GoodsReceiptLineRequestDto> lines,
            string screen,
            string currentUser,
            CancellationToken ct)
        {
            // Checks run in this order: header, origin, lines, posting period, duplicate serials,
            // user fields. Only after all of them pass does anything reach SAP.
            if (RefuseHeader(header, lines.Count) is { } refuseHeader)
                return refuseHeader;

            // Origin (material reservation) resolution and per-line resolution both run
            // on a shared connection and would otherwise interleave.
            var contextResult = await ResolveContextAsync(origin, ct);
            if (contextResult.Refusal != null)
                return contextResult.Refusal;
            var transaction = contextResult.Value;

            var documentDate = DocumentDateOf(header);
            var resolutions = await ResolveEachAsync(
                lines,
                line => ResolveReceiptLineAsync(line, transaction, documentDate, ct));

            if (resolutions.Refusal != null)
                return resolutions.Refusal;

            var resolved = resolutions.Value;

            // The posting period is checked for the document date once, after the lines, rather
            // than per line.
            if (await RefuseClosedPeriodAsync(documentDate, ct) is { } closedPeriod)
                return closedPeriod;

            // The same serial on two lines would be refused by SAP after partial work, so it is
            // refused here first.
            if (RefuseDuplicateSerials(resolved) is { } duplicateSerial)
                return duplicateSerial;

            // A value the header does not accept refuses the whole receipt before anything reaches SAP.
            var (userFieldRefusal, userFields) = await ResolveUserFieldsAsync(UserFieldTables["GoodsReceipt"], header.UserFields, ct);
            if (userFieldRefusal != null)
                return userFieldRefusal;

            var document = new SapInventoryDocumentDto
            {
                UserFields = userFields,
                DocDate = documentDate.ToString("yyyy-MM-dd"),
                Reference2 = EmptyToNull(header.Reference),
                Comments = EmptyToNull(header.EntryReason),
                DocumentLines = resolved.Select((line, index) => BuildDocumentLine(line, index, true, IsHana)).ToList()
            };

            StampOrigin(document, transaction.Type, screen);

            var (documentEntry, documentNumber, documentError) = await TryPostToSapAsync(
                GoodsReceiptEntity, document, GoodsReceiptDocument,
                resolved.Select(line => line.ItemCode).ToList());
            // A SAP failure returns before any bin booking or QC order, so neither is attempted
            // for an unposted document.
            if (documentError != null)
                return documentError;

            LogPosted(GoodsReceiptDocument, screen, resolved, documentEntry);

            // SAP has just posted the receipt and put every batch and serial into the BEAS warehouse's NO SBO
            // bin. Send each BEAS-managed one to its own bin, which releases the NO SBO availability and puts
            // the stock where the destination bin is. The lease context the receipt registered rides along, as
            // the BEAS tracking attached to the product must account for the bin movement it triggers.
            var binBookingErrors = await BookBeasBinsAsync(
                GoodsReceiptObjectType,
                GoodsReceiptDocument,
                documentEntry,
                resolved.Select((line, index) => new BeasBinMovement(index, line, line.WarehouseCode, line.BinCode, false)).Where(m => m.Line.BeasBins).ToList());

            // A finished good is put under a batch, a merchandise under an entry.
            var departmentType = transaction.Type == WorkOrderTransactionType ? "E" : "M";

            // Posted goods that open one quality order per line when their item has one.
            var qcOrders = await CreateQcOrdersAsync(
                departmentType,
                documentEntry,
                documentNumber,
                documentDate,
                resolved.Select((line, index) => ToQcOrderLine(line, index, line.WarehouseCode)).ToList(),
                currentUser);

            return PostedResult(documentEntry, documentNumber, resolved, binBookingErrors, qcOrders);
        }

        /// <summary>Resolves one receipt line against the warehouse, bin and batch, and refuses a material line whose item differs from its reservation's.</summary>
        private async Task<Resolution<ResolvedLine>> ResolveReceiptLineAsync(
            GoodsReceiptLineRequestDto request,
            TransactionContext transaction,
            DateTime documentDate,
            CancellationToken ct)
        {
            // Text that would reach SAP is checked once, in one place, for every transaction type and both entry points.
            if (RefuseLineTexts(request.Notes, request.SupplierSerial, request.InternalSerial) is var (refusalKey, refusalDetail))
                return Resolution<ResolvedLine>.Refused(refusalKey, refusalDetail);

            var item = await ResolveItemAsync(new LineInput(request.ItemCode, request.ItemDescription,
                request.Version, request.Quantity, request.ProjectCode, request.CostCenter), ct);

            if (item.Refusal != null)
                return Resolution<ResolvedLine>.From(item.Refusal);

            // A null price is not compared as negative, so it passes this check.
            if (request.Price < 0)
                return Resolution<ResolvedLine>.Refused("INVENTORY_TRANSACTIONS.REFUSED_PRICE", request.Price!.Value.ToString("0.######"));

            var warehouse = await ResolveLineWarehouseAsync(request.WarehouseCode, item.Value, putsIn: true, ct);

            if (warehouse.Refusal != null)
                return Resolution<ResolvedLine>.From(warehouse.Refusal);

            var batch = await ResolveReceivedBatchAsync(item.Value, request.BatchNumber, ct);

            if (batch.Refusal != null)
                return Resolution<ResolvedLine>.From(batch.Refusal);

            var bin = await ResolveBinAsync(warehouse.Value, request.BinCode, false, ct);

            if (bin.Refusal != null)
                return Resolution<ResolvedLine>.From(bin.Refusal);

            // The dates and serials a batch or serial the receipt creates keeps.
            NewBatchDates newBatch = null;

            // A system number of 0 means the batch or serial does not exist yet, so the receipt
            // creates it. Admission defaults to the document date.
            if (batch.Value.SysNumber == 0 && (item.Value.BatchManaged || item.Value.SerialManaged))
            {
                newBatch = new NewBatchDates(
                    request.AdmissionDate?.Date ?? documentDate,
                    request.ExpiryDate?.Date ?? await ItemExpirationDateAsync(item.Value.ItemCode, request.AdmissionDate?.Date ?? documentDate, ct),
                    EmptyToNull(request.SupplierSerial),
                    EmptyToNull(request.InternalSerial),
                    request.ManufacturingDate?.Date);
            }

            // The material check runs last, on the fully composed line, so it compares the item
            // that will actually be posted.
            return RefuseMaterialMismatch(
                Compose(item.Value, warehouse.Value, bin.Value, batch.Value, request.Price) with
                {
                    WorkOrder = transaction.WorkOrder,
                    NewBatch = newBatch,
                    Notes = EmptyToNull(request.Notes)
                },
                transaction.MaterialItemCode);
        }

        private bool IsHana
        {
            get
            {
                return SapWorkOrderLink.UsesHanaNames(beasContext.Database.ProviderName);
            }
        }

        /// <summary>True when the named BEAS warehouse is bin managed — bin type set and not the off value.</summary>
        private async Task<bool> IsBeasBinManagedAsync(string warehouse, CancellationToken ct)
        {
            // A null, empty or "0" bin type all count as not bin managed.
            return await beasContext.BeasWarehouses.AsNoTracking()
                .AnyAsync(b => b.WhsCode == warehouse && (b.BinType ?? NoBeasBinType) != NoBeasBinType && (b.BinType ?? "") != "", ct);
        }

        /// <summary>True when the local posting period for the exact document date is not closed.</summary>
        private async Task<bool> IsPostingPeriodOpenAsync(DateTime date, CancellationToken ct)
        {
            // The date must fall inside the posting, due and tax ranges of one single period whose
            // status is not "Y". A date covered only by parts of different periods counts as
            // closed.
            return await beasContext.PostingPeriods.AsNoTracking()
                .AnyAsync(p => p.PeriodStatus != "Y" && p.PostingDateFrom <= date && p.PostingDateTo >= date
                    && p.DueDateFrom <= date && p.DueDateTo >= date && p.TaxDateFrom <= date && p.TaxDateTo >= date, ct);
        }

        private static InventoryTransactionResultDto Refuse(string reasonKey, string detail)
        {
            return new InventoryTransactionResultDto { Posted = false, ReasonKey = reasonKey, ReasonDetail = detail };
        }

        /// <summary>True when a BEAS yes/no column's value is an explicit yes.</summary>
        private static bool IsYes(string flag)
        {
            // Surrounding spaces and case are ignored. Null or any other value counts as no.
            return string.Equals(flag?.Trim(), "Y", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The trimmed value, or null when there is nothing to send.</summary>
        private static string EmptyToNull(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        /// <summary>Returns one integer property of the document's top-level object, or null when it is absent or not a number.</summary>
        private static int? ReadInt(JsonDocument document, string property)
        {
            // A missing property, a non-number or a number outside the int range all give null.
            return document.RootElement.TryGetProperty(property, out var element) && element.TryGetInt32(out var value)
                ? value
                : null;
        }
    }
}
