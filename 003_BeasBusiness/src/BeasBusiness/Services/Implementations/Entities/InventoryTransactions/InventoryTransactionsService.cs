using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService : IInventoryTransactionsRepository
{
    private async Task<InventoryTransactionResultDto> PostGoodsIssueAsync(
        DocumentHeader header, string transactionType, IReadOnlyList<IssueLine> lines, string screen, CancellationToken ct)
    {
        var documentDate = DocumentDateOf(header);
        var resolution = await ResolveDocumentAsync(lines, documentDate, ct);
        if (resolution.Refusal is not null) { return resolution.Refusal; }
        var resolved = resolution.Value!;

        var (userFieldsRefusal, userFields) = await ResolveUserFieldsAsync(UserFieldTables["GoodsIssue"], header.UserFields, ct);
        if (userFieldsRefusal is not null) { return userFieldsRefusal; }

        var payload = new SapInventoryDocumentDto
        {
            DocDate = documentDate.ToString("yyyy-MM-dd"),
            Reference2 = EmptyToNull(header.Reference),
            Comments = EmptyToNull(header.EntryReason),
            DocumentLines = [.. resolved.Select((line, index) => BuildDocumentLine(line, index, createsBatchesAndSerials: false, IsHana))],
            UserFields = userFields
        };
        // Stamped after the payload is built and before posting, so the origin travels with the
        // document.
        StampOrigin(payload, transactionType, screen);

        var (documentEntry, documentNumber, sapError) = await TryPostToSapAsync(GoodsIssueEntity, payload, GoodsIssueDocument,
            [.. resolved.Select(line => line.ItemCode)]);
        if (sapError is not null) { return sapError; }

        // Logged before bins are booked, so a later bin failure still leaves a record of the
        // posted DocEntry.
        LogPosted(GoodsIssueDocument, screen, resolved, documentEntry);

        var binWarnings = await BookBeasBinsAsync(GoodsIssueObjectType, GoodsIssueDocument, documentEntry,
            [.. resolved.Select((line, index) => new BeasBinMovement(index, line, line.WarehouseCode, line.BinCode, TakesOut: true)).Where(m => m.Line.BeasBins)]);
        return PostedResult(documentEntry, documentNumber, resolved, binWarnings);
    }

    /// <summary>
    /// Resolves every line of a document and runs all the refusals that do not need the resolved numbers
    /// - closed period, duplicate serial lines and reserved stock - refusing at the first offending line.
    /// </summary>
    private async Task<Resolution<List<ResolvedLine>>> ResolveDocumentAsync(IReadOnlyList<IssueLine> lines, DateTime documentDate, CancellationToken ct)
    {
        var resolution = await ResolveEachAsync(lines, async line =>
        {
            var resolved = await ResolveIssueLineAsync(line.Request, ct);
            // A line that resolved but names a different material item is still refused, and the
            // work order and RFID are attached only to lines that passed.
            return resolved.Refusal is not null ? resolved : RefuseMaterialMismatch(resolved.Value! with
            {
                WorkOrder = line.WorkOrder, Rfid = (line.Request.Rfid ?? "").Trim()
            }, line.MaterialItemCode);
        });
        if (resolution.Refusal is not null) { return resolution; }
        var resolvedLines = resolution.Value!;

        // Each check runs only when the one before it passed. The closed-period check needs no
        // lines, and the duplicate-serial check needs no lookups, so both run before the
        // reserved-stock queries.
        var refusal = await RefuseClosedPeriodAsync(documentDate, ct) ?? RefuseDuplicateSerials(resolvedLines)
                                                                      ?? await RefuseReservedStockAsync(resolvedLines, ct);
        return refusal is not null ? Resolution<List<ResolvedLine>>.From(refusal) : resolution;
    }

    /// <summary>One goods-issue line: texts, item, warehouse (the item's default when the line names none), batch and bin.</summary>
    private async Task<Resolution<ResolvedLine>> ResolveIssueLineAsync(GoodsIssueLineRequestDto request, CancellationToken ct) =>
        RefuseLineTexts(request.Notes) is (var textsKey, var textsLimit) ? Resolution<ResolvedLine>.Refused(textsKey, textsLimit)
        : await ResolveItemAsync(new LineInput(request.ItemCode, request.ItemDescription, request.Version, request.Quantity, request.ProjectCode, request.CostCenter), ct) is var item && item.Refusal is not null ? Resolution<ResolvedLine>.From(item.Refusal)
        : await ResolveLineWarehouseAsync(request.WarehouseCode, item.Value!, putsIn: false, ct) is var warehouse && warehouse.Refusal is not null ? Resolution<ResolvedLine>.From(warehouse.Refusal)
        : await ResolveExistingBatchAsync(item.Value!, request.BatchNumber, ct) is var batch && batch.Refusal is not null ? Resolution<ResolvedLine>.From(batch.Refusal)
        : await ResolveBinAsync(warehouse.Value!, request.BinCode, takesOut: true, ct) is var bin && bin.Refusal is not null ? Resolution<ResolvedLine>.From(bin.Refusal)
        : Resolution<ResolvedLine>.Resolved(Compose(item.Value!, warehouse.Value!, bin.Value!, batch.Value!) with
        {
            Notes = EmptyToNull(request.Notes)
        });

    /// <summary>The line's warehouse: its own when it names one, else the item's default.</summary>
    private async Task<Resolution<ResolvedWarehouse>> ResolveLineWarehouseAsync(string? requested, ResolvedItem item, bool putsIn, CancellationToken ct)
    {
        // An empty requested code counts as absent, so the item's default is used; when both are
        // missing the refusal names the item, since there is no warehouse to name.
        var warehouse = EmptyToNull(requested) ?? item.DefaultWarehouse ?? "";
        return warehouse.Length == 0
            ? Resolution<ResolvedWarehouse>.Refused("INVENTORY_TRANSACTIONS.REFUSED_NO_WAREHOUSE", item.ItemCode)
            : await ResolveWarehouseAsync(warehouse, putsIn, ct);
    }

    /// <summary>The movement's bin, checked against the warehouse's SAP or BEAS bins; without one the movement
    /// posts without a bin.</summary>
    private async Task<Resolution<ResolvedBin>> ResolveBinAsync(ResolvedWarehouse warehouse, string? requested, bool takesOut, CancellationToken ct)
    {
        // A take without a bin posts with no bin, and in a BeasBins warehouse the bin-stock check
        // then refuses it unless a bin-less position holds enough.
        var code = EmptyToNull(requested);
        if (code is null || !warehouse.BinManaged) { return Resolution<ResolvedBin>.Resolved(new ResolvedBin("", null)); }
        if (warehouse.SapBins)
        {
            var absEntry = await beasContext.BinLocations.AsNoTracking()
                .Where(b => b.WhsCode == warehouse.Code && b.BinCode == code && (b.Disabled ?? "N") != "Y")
                .Select(b => (int?)b.AbsEntry).FirstOrDefaultAsync(ct);
            return absEntry is not null ? Resolution<ResolvedBin>.Resolved(new ResolvedBin(code, absEntry)) : Resolution<ResolvedBin>.Refused("INVENTORY_TRANSACTIONS.REFUSED_NO_BIN", warehouse.Code + "/" + code);
        }
        // A BEAS bin that is deleted is unknown; one locked for removal cannot be taken from.
        var row = await beasContext.BeasBinLocations.AsNoTracking()
            .Where(b => b.WhsCode == warehouse.Code && b.BinCode == code && (b.DeleteFlag ?? "N") != DeletedFlag)
            .Select(b => new { b.RemoveLocked }).FirstOrDefaultAsync(ct);
        return row is null ? Resolution<ResolvedBin>.Refused("INVENTORY_TRANSACTIONS.REFUSED_NO_BIN", warehouse.Code + "/" + code)
            : takesOut && row.RemoveLocked == RemoveLockedFlag ? Resolution<ResolvedBin>.Refused("INVENTORY_TRANSACTIONS.REFUSED_BIN_LOCKED", warehouse.Code + "/" + code)
            : Resolution<ResolvedBin>.Resolved(new ResolvedBin(code, null));
    }

    private static Resolution<ResolvedLine> RefuseMaterialMismatch(ResolvedLine line, string? materialItemCode) =>
        materialItemCode is null || string.Equals(line.ItemCode, materialItemCode, StringComparison.OrdinalIgnoreCase)
            ? Resolution<ResolvedLine>.Resolved(line)
            : Resolution<ResolvedLine>.Refused("INVENTORY_TRANSACTIONS.REFUSED_MATERIAL_ITEM_MISMATCH", materialItemCode);

    // A serial or a batch alike. Price stays null unless the caller resolved one.
    private static ResolvedLine Compose(ResolvedItem item, ResolvedWarehouse warehouse, ResolvedBin bin, ResolvedBatch batch, decimal? price = null) =>
        new(item.ItemCode, item.Description, batch.Version ?? item.Version, warehouse.Code,
            bin.Code, bin.AbsEntry, batch.SysNumber, batch.BatchNumber,
            item.SerialManaged, batch.SerialNumber, item.Quantity, item.ProjectCode, item.CostCenter,
            warehouse.BeasBins, batch.BeasKey, price);

    // The length limits on the texts an operator types (a line's notes, a serial's supplier or
    // internal number); each refusal echoes the limit it checked against.
    private static (string Key, string Limit)? RefuseLineTexts(string? notes, string? supplierSerial = null, string? internalSerial = null) =>
        (EmptyToNull(notes)?.Length ?? 0) > LineNotesMaxLength ? ("INVENTORY_TRANSACTIONS.REFUSED_NOTES_TOO_LONG", LineNotesMaxLength.ToString())
        : (EmptyToNull(supplierSerial)?.Length ?? 0) > BatchTextMaxLength || (EmptyToNull(internalSerial)?.Length ?? 0) > BatchTextMaxLength ? ("INVENTORY_TRANSACTIONS.REFUSED_BATCH_TEXT_TOO_LONG", BatchTextMaxLength.ToString())
        : null;

    /// <summary>The refusals a document's header and line count can trigger without any lookup.</summary>
    private static InventoryTransactionResultDto? RefuseHeader(DocumentHeader header, int lineCount) =>
        lineCount == 0 ? Refuse("INVENTORY_TRANSACTIONS.REFUSED_NO_LINES", "")
        : EmptyToNull(header.EntryReason) is { Length: > CommentsMaxLength } reason ? Refuse("INVENTORY_TRANSACTIONS.REFUSED_ENTRY_REASON_TOO_LONG", CommentsMaxLength.ToString())
        : null;

    /// <summary>
    /// Runs a per-line resolution for every request in order, stopping at the first refusal. The
    /// refusal carries that line's 1-based number.
    /// </summary>
    private static async Task<Resolution<List<TLine>>> ResolveEachAsync<TRequest, TLine>(
        IReadOnlyList<TRequest> lines, Func<TRequest, Task<Resolution<TLine>>> resolve) where TLine : class
    {
        var resolved = new List<TLine>(lines.Count);
        for (var index = 0; index < lines.Count; index++)
        {
            var line = await resolve(lines[index]);
            if (line.Refusal is not null)
            {
                // The line number is 1-based, and it overwrites any number the per-line resolution
                // set.
                line.Refusal.LineNumber = index + 1;
                return Resolution<List<TLine>>.From(line.Refusal);
            }
            resolved.Add(line.Value!);
        }
        return Resolution<List<TLine>>.Resolved(resolved);
    }

    /// <summary>The document's date, or today, at midnight.</summary>
    private static DateTime DocumentDateOf(DocumentHeader header) =>
        (header.DocumentDate ?? DateTime.Today).Date;

    private async Task<InventoryTransactionResultDto?> RefuseClosedPeriodAsync(DateTime documentDate, CancellationToken ct) =>
        await IsPostingPeriodOpenAsync(documentDate, ct) ? null : Refuse("INVENTORY_TRANSACTIONS.REFUSED_PERIOD_CLOSED", documentDate.ToString("yyyy-MM-dd"));

    /// <summary>A serial in two rows of one document would otherwise only lose when the second row hits the stock.</summary>
    private static InventoryTransactionResultDto? RefuseDuplicateSerials(IReadOnlyList<ResolvedLine> lines)
    {
        var seen = new HashSet<(string ItemCode, int SysNumber, string Serial)>();
        for (var index = 0; index < lines.Count; index++)
        {
            var line = lines[index];
            // A resolved serial is keyed by its system number alone; the serial text only tells
            // lines apart when the system number is 0, so two unresolved rows with different texts
            // are not counted as duplicates.
            var serial = line.SysNumber == 0 ? line.SerialNumber ?? "" : "";
            // Only serial-managed items are checked; batch items may repeat freely across lines.
            if (line.SerialManaged && !seen.Add((line.ItemCode, line.SysNumber, serial)))
            {
                var refusal = Refuse("INVENTORY_TRANSACTIONS.REFUSED_SERIAL_DUPLICATE", line.ItemCode);
                refusal.LineNumber = index + 1;
                return refusal;
            }
        }
        return null;
    }

    /// <summary>
    /// Refuses the document ahead of SAP when a take would need more than a BeasBins bin holds, or would
    /// leave stock serving a work order's committed reservations, reporting what is available. Lines are
    /// grouped per item + warehouse + bin + batch.
    /// </summary>
    private async Task<InventoryTransactionResultDto?> RefuseReservedStockAsync(IReadOnlyList<ResolvedLine> lines, CancellationToken ct)
    {
        // Stock lists are cached per item, warehouse and reservation owner, so each combination is
        // queried once however many lines share it; a null owner means the free-stock view.
        var stockByItemAndWarehouse = new Dictionary<(string ItemCode, string WarehouseCode, WorkOrderReservationOwner? Owner), IReadOnlyList<UnreservedStockDto>>();
        async Task<UnreservedStockDto?> StockOfAsync(ResolvedLine line, WorkOrderReservationOwner? owner)
        {
            var key = (line.ItemCode, line.WarehouseCode, owner);
            if (!stockByItemAndWarehouse.TryGetValue(key, out var stock))
            {
                stock = await reservationsService.GetUnreservedStockAsync(line.ItemCode, line.WarehouseCode, owner, ct);
                stockByItemAndWarehouse[key] = stock;
            }
            // A position matches only when bin and system number agree; a line without a bin
            // matches the bin-less position (entry 0).
            return stock.FirstOrDefault(position => position.BinAbsEntry == (line.BinAbsEntry ?? 0) && position.SysNumber == line.SysNumber);
        }

        // Lines are grouped before checking, so two rows taking 3 each from a bin holding 5 are
        // refused together (6 > 5), where per-line checks would pass both.
        foreach (var group in lines.Select((line, index) => (line, index)).GroupBy(x => (x.line.ItemCode, x.line.WarehouseCode, x.line.BinCode, x.line.SysNumber, x.line.BeasBatchKey)))
        {
            var first = group.First().line;
            var firstLine = group.First().index + 1;
            var freeStock = await StockOfAsync(first, null);
            var fromFreeStock = group.Sum(x => x.line.Quantity);
            // The bin-stock check applies only to BeasBins warehouses; there a missing position
            // means nothing is on hand, and the refusal reports 0.
            if (first.BeasBins && (freeStock is null || freeStock.OnHand < fromFreeStock))
            {
                var refusal = Refuse("INVENTORY_TRANSACTIONS.REFUSED_BIN_STOCK", first.BinCode);
                refusal.Available = Math.Max(freeStock?.OnHand ?? 0, 0);
                refusal.LineNumber = firstLine;
                return refusal;
            }
            // With nothing reserved, the on-hand check above is the only one this group needs.
            if (freeStock is null || freeStock.Reserved <= 0) { continue; }
            // A take is served first from the reservation of the work order it is issued against: that
            // reservation is this document's own claim on the stock. Only each owner's quantity beyond
            // their reservation eats into stock nobody has claimed.
            fromFreeStock = 0m;
            foreach (var owned in group.GroupBy(x => x.line.WorkOrder))
            {
                // A line without a work order claims no reservation. Example: owner A takes 8 and
                // holds 5 reserved, an unowned line takes 2, so 3 + 2 = 5 must come from available
                // stock.
                var claimed = owned.Key is null ? 0 : (await StockOfAsync(first, owned.Key))?.ReservedByWorkOrder ?? 0;
                fromFreeStock += Math.Max(0, owned.Sum(x => x.line.Quantity) - claimed);
            }
            // The refusal reports the whole group's first line, and Available is clamped at 0 so a
            // negative figure is never shown.
            if (freeStock.Available >= fromFreeStock) { continue; }
            var reserved = Refuse("INVENTORY_TRANSACTIONS.REFUSED_RESERVED", first.ItemCode);
            reserved.Reserved = freeStock.Reserved;
            reserved.Available = Math.Max(freeStock.Available, 0);
            reserved.LineNumber = firstLine;
            return reserved;
        }
        return null;
    }

    /// <summary>
    /// Maps the SAP refusals an operator can act on to a refusal key, naming the item and, when SAP gives
    /// one, the 1-based line. Returns null for anything else.
    /// </summary>
    internal static InventoryTransactionResultDto? ReadableSapRefusal(string? sapMessage, IReadOnlyList<string> lineItems, string? sapResponse = null)
    {
        var integration = sapMessage ?? "";
        // The inner exception's message is searched too, because SAP's detail may sit only there.
        // The line number is read from the outer message alone.
        var text = integration + " " + sapResponse;
        var lineMatch = Regex.Match(integration, @"\[line:\s*(\d+)\]", RegexOptions.IgnoreCase);
        // A line number outside 1..count is ignored, so indexing into lineItems below cannot go
        // out of range.
        var line = lineMatch.Success && int.Parse(lineMatch.Groups[1].Value, global::System.Globalization.CultureInfo.InvariantCulture) is var number && number >= 1 && number <= lineItems.Count
            ? (int?)number
            : null;
        string ItemOf(string? named) =>
            named ?? (line is { } index ? lineItems[index - 1] : lineItems.Count > 0 ? lineItems[0] : "");
        string? reasonKey = null, item = null;
        // Only the first matching case applies, checked in this order, so a text mentioning both
        // negative inventory and a locked warehouse maps to not-enough-stock.
        if (text.Contains("negative inventory", StringComparison.OrdinalIgnoreCase))
        {
            reasonKey = "INVENTORY_TRANSACTIONS.REFUSED_NOT_ENOUGH_STOCK";
        }
        else if (text.Contains("10001069", StringComparison.Ordinal) || Regex.IsMatch(text, @"\bItem\s+\S+\s+is inactive\b", RegexOptions.IgnoreCase))
        {
            reasonKey = "INVENTORY_TRANSACTIONS.REFUSED_ITEM_INACTIVE";
            var named = Regex.Match(text, @"Item\s+(\S+)\s+is inactive", RegexOptions.IgnoreCase);
            item = named.Success ? named.Groups[1].Value : null;
        }
        else if (text.Contains("OITW.Locked", StringComparison.OrdinalIgnoreCase) || text.Contains("warehouse is locked", StringComparison.OrdinalIgnoreCase))
        {
            reasonKey = "INVENTORY_TRANSACTIONS.REFUSED_ITEM_WAREHOUSE_LOCKED";
            // The item is read from the text between a dash and a closing quote; when that is
            // absent, the line's item stands in.
            var named = Regex.Match(text, @"-\s*(\S+)'", RegexOptions.IgnoreCase);
            item = named.Success ? named.Groups[1].Value : null;
        }
        if (reasonKey is null) { return null; }
        var refusal = Refuse(reasonKey, ItemOf(item));
        refusal.LineNumber = line;
        return refusal;
    }

    /// <summary>
    /// Posts a document to SAP. A refusal that <see cref="ReadableSapRefusal"/> recognises comes back as the
    /// operator's refusal; any other failure is rethrown.
    /// </summary>
    private async Task<(int DocEntry, int? DocNum, InventoryTransactionResultDto? Refusal)> TryPostToSapAsync<T>(
        string entity, T payload, string document, IReadOnlyList<string> lineItems)
    {
        try
        {
            var posted = await PostToSapAsync(entity, payload, document);
            return (posted.DocEntry, posted.DocNum, null);
        }
        catch (HttpRequestException ex) when (ReadableSapRefusal(ex.Message, lineItems, ex.InnerException?.Message) is { } readable)
        {
            // SAP's own words stay in the log; the operator sees the mapped refusal instead.
            logger.LogInformation("SAP refused the {Document}: {SapMessage} (shown as {Reason})", document, ex.Message, readable.ReasonKey);
            return (0, null, readable);
        }
    }

    private async Task<(int DocEntry, int? DocNum)> PostToSapAsync<T>(string entity, T payload, string document)
    {
        using var response = await sapClient.PostAndReadAsync(entity, payload);
        // SAP accepted the post, so this throws instead of retrying; a retry could post the
        // document twice.
        if (ReadInt(response, "DocEntry") is not { } posted) { throw new InvalidOperationException($"SAP accepted the {document} but returned no DocEntry; the document may exist without being reported here."); }
        return (posted, ReadInt(response, "DocNum"));
    }

    private sealed record ResolvedItem(
        string ItemCode,
        string Description,
        string? Version,
        decimal Quantity,
        bool BatchManaged,
        bool SerialManaged,
        string? DefaultWarehouse,
        string? ProjectCode,
        string? CostCenter);
    private sealed record ResolvedWarehouse(string Code, bool SapBins, bool BeasBins)
    {
        /// <summary>
        /// A warehouse counts as bin-managed when either bin flag is set; only when both are false
        /// is it treated as having no bins.
        /// </summary>
        public bool BinManaged => SapBins || BeasBins;
    }
    private sealed record IssueLine(
        GoodsIssueLineRequestDto Request,
        WorkOrderReservationOwner WorkOrder,
        string MaterialItemCode
    )
    {
    }
    private sealed record LineInput(
        string ItemCode,
        string? ItemDescription,
        string? Version,
        decimal Quantity,
        string? ProjectCode,
        string? CostCenter);
    private sealed record ResolvedBin(string Code, int? AbsEntry);

        private sealed record QcOrderOutcome(
            List<string> ChargeIds,
            List<InventoryTransactionQcOrderErrorDto> Errors,
            HashSet<int> LinesUnderInspection,
            HashSet<int> LinesDecidedByClosedOrder);
        private sealed record ResolvedTransferLine(
            ResolvedLine Source,
            ResolvedWarehouse ToWarehouse,
            ResolvedBin ToBin);
        private sealed record TargetResolution(
            InventoryTransactionResultDto? Refusal,
            string WarehouseCode,
            string BinCode,
            int? BinAbsEntry,
            bool BeasBin) {

            /// <summary>
            /// A refusal carries no target: both codes are empty, BinAbsEntry is null and
            /// BeasBin is false, so read the other fields only when Refusal is null.
            /// </summary>
            public static TargetResolution From(InventoryTransactionResultDto refusal) =>
                new(refusal, "", "", null, false);
        }
}
