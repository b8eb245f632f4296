/*
 * Turns the log rows of one batch or serial into trace documents. It loads the ordered log,
 * fetches BEAS details per SAP document type and finds the first quality order per base document.
 * It then walks the log once, dropping duplicate positions and collapsing multi-position transfers
 * and batch splits into one posting each, and relabels their types. The later helpers each follow
 * one pattern: collect distinct keys from the documents, run one query, and write the results back
 * into the same DTO objects in place. The database context is the only shared state.
 */
using BeasBusiness.Models.BatchNumberTransfer;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.BatchTracing;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.SerialNumber;
using Microsoft.EntityFrameworkCore;
using System.Globalization;
using DetailKey = System.ValueTuple<int, int, int?>;

namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

/// <summary>
/// Counterpart of <c>BeasDBView_BatchTracing_docs</c>, built on the SAP inventory transaction log.
/// </summary>
internal sealed partial class BatchTraceDocuments
{
    /// <summary>
    /// One registered document with its SAP document type and entry.
    /// </summary>
    private sealed class Posting
    {
        /// <summary>
        /// Keeps the numeric SAP type and entry even after Document.DocType or DocEntry is
        /// relabelled, for example to "BATCH_SPLIT". AddTimeReceiptsAsync matches on these numeric
        /// values.
        /// </summary>
        public int SapDocType { get; init; }
        public int SapDocEntry { get; init; }
        public BatchTraceDocumentDto Document { get; init; } = null!;
        /// <summary>
        /// Set by Postings for batch splits and read by AddBatchTransferTypesAsync to pick the
        /// documents it may rename.
        /// </summary>
        public bool IsBatchTransfer { get; set; }
    }

    /// <summary>
    /// The documents of the log of the batch/serial, with their BEAS details and quality orders.
    /// </summary>
    private async Task<List<Posting>> PostingsAsync(
        string itemCode, int sysNumber, bool isSerial, CancellationToken ct)
    {
        var log = await LogRowsQuery(beasContext, itemCode, sysNumber).ToListAsync(ct);
        if (log.Count == 0)
            return [];

        // The batch or serial notes are the default Notes of every posting. ApplyDetail replaces
        // them with the detail comments, even when those comments are null.
        var batchNotes = Truncate(await BatchNotesAsync(itemCode, sysNumber, isSerial, ct), BatchNotesLength);
        var details = await DetailsAsync(log, ct);
        var qcOrders = await QcOrdersByBaseAsync(log, details, ct);
        return Postings(log, batchNotes, details, qcOrders);
    }

    private static List<Posting> Postings(
        List<LogRow> log,
        string? batchNotes,
        Dictionary<DetailKey, DocumentDetailRow> details,
        Dictionary<(string BaseType, int BaseDocEntry), int> qcOrders)
    {
        List<Posting> postings = [];
        // The warehouse is part of the key, so the same document line is kept once per warehouse.
        // A null warehouse counts as "" so that all null warehouses share one key.
        HashSet<(int DocType, int DocEntry, int DocLine, string? WhsCode)> seen = [];
        (int DocType, int DocEntry)? lastRelease = null;
        for (var index = 0; index < log.Count; index++)
        {
            var row = log[index];
            var key = (row.DocType, row.DocEntry, row.DocLine, row.WhsCode ?? "");
            // The duplicate check runs before the release check, and a row skipped as a further
            // release position is never added to seen.
            if (seen.Contains(key))
                continue;
            // further positions of a transfer or batch split document are not reported again
            if (lastRelease == (row.DocType, row.DocEntry))
                continue;
            seen.Add(key);

            var posting = BasePosting(row, batchNotes);
            postings.Add(posting);
            // Without a BEAS detail the posting keeps only its log data. No relabelling, target
            // warehouse or release skipping applies, so each position of such a document is
            // reported.
            var detail = DetailOf(row, details);
            if (detail is null)
                continue;
            ApplyDetail(posting.Document, row, detail, qcOrders);

            // Example: a type 67 document logs the row warehouse 01 quantity -5, then the row
            // warehouse 02 quantity +5. The first row becomes the posting with ToLocation 02, and
            // the second row is skipped through lastRelease.
            if (row.DocType == 67)
            {
                // a transfer takes the warehouse of the next position of the document as target
                lastRelease = (row.DocType, row.DocEntry);
                posting.Document.ToLocation = NextWarehouseOfSameDocument(log, index);
            }

            // Trimmed because base type values may carry padding. Without the trim the comparison
            // with "T" or "QC" would fail.
            var baseType = detail.BaseType?.Trim();
            if (baseType == BatchTransferBaseType)
            {
                lastRelease = (row.DocType, row.DocEntry);
                posting.IsBatchTransfer = true;
                // From here on DocEntry holds the base document entry, which
                // AddBatchTransferTypesAsync looks up among the batch number transfers.
                posting.Document.DocType = "BATCH_SPLIT";
                posting.Document.DocEntry = detail.BaseDocEntry;
                posting.Document.DocNum = detail.BaseDocEntry?.ToString(CultureInfo.InvariantCulture);
            }
            else if (baseType == QcBaseType && row.DocType == 67)
            {
                // This overrides any quality order that ApplyDetail found through the base
                // document lookup.
                posting.Document.DocType = "QC_RELEASE";
                posting.Document.QcOrderDocEntry = detail.BaseDocEntry;
            }
        }

        return postings;
    }

    /// <summary>
    /// The document of a log row without the document specific details.
    /// </summary>
    private static Posting BasePosting(LogRow row, string? batchNotes)
    {
        // DocType holds the numeric SAP type as an invariant string until Postings or the later
        // steps relabel it.
        return new Posting
        {
            SapDocType = row.DocType,
            SapDocEntry = row.DocEntry,
            Document = new BatchTraceDocumentDto
            {
                DocType = row.DocType.ToString(CultureInfo.InvariantCulture),
                DocEntry = row.DocEntry,
                DocNum = row.DocNum?.ToString(CultureInfo.InvariantCulture),
                LineNum = row.DocLine,
                DocDate = row.DocDate,
                Quantity = row.Quantity ?? 0,
                WhsCode = row.WhsCode,
                CardCode = LogNamesBusinessPartner(row.DocType) ? row.CardCode : null,
                CardName = LogNamesBusinessPartner(row.DocType) ? row.CardName : null,
                Notes = batchNotes
            }
        };
    }

    /// <summary>
    /// Goods receipts and issues take no business partner from the log.
    /// </summary>
    private static bool LogNamesBusinessPartner(int docType)
    {
        // Card data for these types is filled later from the work order position in
        // AddWorkOrdersAsync.
        return docType != 59
               && docType != 60;
    }

    private static void ApplyDetail(
        BatchTraceDocumentDto document,
        LogRow row,
        DocumentDetailRow detail,
        Dictionary<(string BaseType, int BaseDocEntry), int> qcOrders)
    {
        // The BEAS document number wins, and the log number stays only when the detail has none.
        document.DocNum = detail.DocNum?.ToString(CultureInfo.InvariantCulture) ?? document.DocNum;
        document.PersonnelId = string.IsNullOrWhiteSpace(detail.PersonnelId) ? null : detail.PersonnelId.Trim();
        document.Station = detail.Station;
        document.BeasVersion = detail.BeasVersion;
        document.ItemVersion = detail.ItemVersion;
        document.Reference = detail.Reference2;
        document.Notes = Truncate(detail.Comments, CommentsLength);
        // Keyed with DocType, which still holds the numeric type string at this point because
        // relabelling happens after ApplyDetail. This matches the invariant string keys built in
        // QcOrdersByBaseAsync.
        document.QcOrderDocEntry = qcOrders.TryGetValue((document.DocType, row.DocEntry), out var qcOrder) ? qcOrder : null;
        // A null or zero work order entry leaves the work order fields unset, and
        // AddWorkOrdersAsync then skips the document.
        if (detail.WoDocEntry is > 0)
        {
            document.WorkOrderDocEntry = detail.WoDocEntry;
            document.WorkOrderLine = detail.WoLine;
            document.BomPosition = detail.BomPosition;
        }
    }

    /// <summary>
    /// The warehouse of the next log position of the same document.
    /// </summary>
    private static string? NextWarehouseOfSameDocument(List<LogRow> log, int index)
    {
        if (index + 1 >= log.Count)
            return null;
        var next = log[index + 1];
        // Only the directly following row counts, which relies on the log order by LogEntry.
        return next.DocEntry == log[index].DocEntry && next.DocType == log[index].DocType
            ? next.WhsCode
            : null;
    }

    /// <summary>
    /// The BEAS detail of a log position, by line or else for the whole document; the detail
    /// does not need to exist, hence no exception.
    /// </summary>
    private static DocumentDetailRow? DetailOf(LogRow row, Dictionary<DetailKey, DocumentDetailRow> details)
    {
        // A line specific detail wins, and a detail stored without a line applies to every
        // position of the document. Example: with details only for (67, 10, null), the rows (67,
        // 10, 0) and (67, 10, 1) both resolve to it.
        return details.TryGetValue(new DetailKey(row.DocType, row.DocEntry, row.DocLine), out var detail)
            ? detail
            : details.GetValueOrDefault(new DetailKey(row.DocType, row.DocEntry, null));
    }

    // --------------------------------------------------------------- BEAS

    private async Task<Dictionary<DetailKey, DocumentDetailRow>> DetailsAsync(List<LogRow> log, CancellationToken ct)
    {
        Dictionary<DetailKey, DocumentDetailRow> details = [];
        // Only types that BatchTraceDocumentSources handles get details, and each type costs one
        // query.
        var perType = log
            .Where(row => BatchTraceDocumentSources.DocTypes.Contains(row.DocType))
            .GroupBy(row => row.DocType);
        foreach (var type in perType)
        {
            var logged = type.Select(row => (row.DocEntry, row.DocLine)).ToHashSet();
            // Entries and lines are passed as separate lists, so the query can return pairs the
            // log never had. The check below drops them while keeping document level rows with no
            // line.
            foreach (var row in await BatchTraceDocumentSources.DetailsQuery(
                         beasContext,
                         type.Key,
                         type.DistinctValues(row => row.DocEntry),
                         type.DistinctValues(row => row.DocLine)).ToListAsync(ct))
            {
                if (row.LineNum is not null && !logged.Contains((row.DocEntry, row.LineNum.Value)))
                    continue;
                // TryAdd keeps the first row per key when the query returns duplicates.
                details.TryAdd(new DetailKey(type.Key, row.DocEntry, row.LineNum), row);
            }
        }

        return details;
    }

    /// <summary>
    /// The first quality order per base document type and entry of the log positions that
    /// have a BEAS detail.
    /// </summary>
    private async Task<Dictionary<(string BaseType, int BaseDocEntry), int>> QcOrdersByBaseAsync(
        List<LogRow> log, Dictionary<DetailKey, DocumentDetailRow> details, CancellationToken ct)
    {
        var docEntries = log.Where(row => DetailOf(row, details) is not null).ToList();
        if (docEntries.Count == 0)
            return [];

        // Types are sent as strings because a quality order's BaseType is text.
        var docTypes = docEntries.DistinctValues(row => row.DocType.ToString(CultureInfo.InvariantCulture));
        var baseDocEntries = docEntries.DistinctValues(row => row.DocEntry);
        var orders = await QcOrdersByBaseQuery(beasContext, docTypes, baseDocEntries).ToListAsync(ct);
        // Base types are trimmed to match the trimmed lookup key. Min takes the lowest quality
        // order entry, so "first" means the lowest DocEntry.
        return orders
            .GroupBy(row => (BaseType: row.BaseType?.Trim() ?? "", BaseDocEntry: row.BaseDocEntry ?? 0))
            .ToDictionary(group => group.Key, group => group.Min(row => row.DocEntry ?? 0));
    }

    // ------------------------------------------------------------ numbers

    private async Task<int?> SysNumberOfAsync(string itemCode, string distNumber, bool isSerial, CancellationToken ct)
    {
        // Serials and batches are held in separate tables. FirstOrDefault takes one arbitrary
        // match if several exist.
        if (isSerial)
        {
            return await beasContext.SerialNumbers
                .AsNoTracking()
                .Where(serial => serial.ItemCode == itemCode && serial.DistNumber == distNumber)
                .Select(serial => serial.SysNumber)
                .FirstOrDefaultAsync(ct);
        }

        return await beasContext.BatchNumbers
            .AsNoTracking()
            .Where(batch => batch.ItemCode == itemCode && batch.DistNumber == distNumber)
            .Select(batch => batch.SysNumber)
            .FirstOrDefaultAsync(ct);
    }

    private async Task<string?> BatchNotesAsync(string itemCode, int sysNumber, bool isSerial, CancellationToken ct)
    {
        if (isSerial)
        {
            return await beasContext.SerialNumbers
                .AsNoTracking()
                .Where(serial => serial.ItemCode == itemCode && serial.SysNumber == sysNumber)
                .Select(serial => serial.Notes)
                .FirstOrDefaultAsync(ct);
        }

        return await beasContext.BatchNumbers
            .AsNoTracking()
            .Where(batch => batch.ItemCode == itemCode && batch.SysNumber == sysNumber)
            .Select(batch => batch.Notes)
            .FirstOrDefaultAsync(ct);
    }

    // -------------------------------------------------------- time receipts

    /// <summary>
    /// Adds the time receipt and the resource of the production time posted with each goods
    /// receipt or issue. A posting without recorded time simply stays unlinked.
    /// </summary>
    private async Task AddTimeReceiptsAsync(List<Posting> postings, CancellationToken ct)
    {
        // Only goods receipts (59) and issues (60) carry production time. Receipts match the
        // time's PostInDocEntry and issues match its PostOutDocEntry.
        var workOrderPostings = postings.Where(posting => posting.SapDocType is 59 or 60).ToList();
        var byReceipt = await TimeReceiptsAsync(workOrderPostings, 59, ct);
        var byIssue = await TimeReceiptsAsync(workOrderPostings, 60, ct);
        foreach (var posting in workOrderPostings)
        {
            var lookup = posting.SapDocType == 59 ? byReceipt : byIssue;
            if (!lookup.TryGetValue(posting.SapDocEntry, out var time))
                continue;
            posting.Document.TimeReceiptId = time.Id.ToString(CultureInfo.InvariantCulture);
            posting.Document.ResourceId = time.ResourceId?.Trim();
        }
    }

    private async Task<Dictionary<int, TimeReceiptRow>> TimeReceiptsAsync(
        List<Posting> postings, int docType, CancellationToken ct)
    {
        var docEntries = postings
            .Where(posting => posting.SapDocType == docType)
            .DistinctValues(posting => posting.SapDocEntry);
        if (docEntries.Count == 0)
            return [];
        // The conditional chooses between two queries that differ only in which posting column
        // they filter and project.
        var rows = await (docType == 59
            ? beasContext.ProductionTimes.AsNoTracking()
                .Where(time => time.PostInDocEntry != null && docEntries.Contains(time.PostInDocEntry.Value))
                .Select(time => new TimeReceiptRow
                {
                    DocEntry = time.PostInDocEntry!.Value,
                    Id = time.BuchNrId,
                    ResourceId = time.APlatzId
                })
            : beasContext.ProductionTimes.AsNoTracking()
                .Where(time => time.PostOutDocEntry != null && docEntries.Contains(time.PostOutDocEntry.Value))
                .Select(time => new TimeReceiptRow
                {
                    DocEntry = time.PostOutDocEntry!.Value,
                    Id = time.BuchNrId,
                    ResourceId = time.APlatzId
                })).ToListAsync(ct);
        // With several time rows for one document, the one with the lowest Id is linked.
        return rows.GroupBy(time => time.DocEntry)
            .ToDictionary(group => group.Key, group => group.OrderBy(time => time.Id).First());
    }

    /// <summary>
    /// Batch splits whose base document is a batch number transfer of the transfer type are
    /// reported as batch transfers.
    /// </summary>
    private async Task AddBatchTransferTypesAsync(List<Posting> postings, CancellationToken ct)
    {
        var documents = postings
            .Where(posting => posting.IsBatchTransfer)
            .Select(posting => posting.Document)
            .ToList();
        if (documents.Count == 0)
            return;

        // DocEntry here is the base entry set for batch splits in Postings, not the SAP log entry.
        var docEntries = documents.DistinctValues(document => document.DocEntry!.Value);
        // The document type filter runs in memory after loading, so it can trim padded values
        // before comparing.
        var batchTransfers = (await beasContext.BatchNumberTransfers
            .AsNoTracking()
            .Where(transfer => docEntries.Contains(transfer.DocEntry))
            .Select(transfer => new { transfer.DocEntry, transfer.DocumentType })
            .ToListAsync(ct))
            .Where(transfer => transfer.DocumentType?.Trim() == BatchTransferDocType)
            .Select(transfer => transfer.DocEntry)
            .ToHashSet();
        foreach (var document in documents
                     .Where(document => batchTransfers.Contains(document.DocEntry!.Value)))
        {
            document.DocType = "BATCH_TRANSFER";
        }
    }

    // -------------------------------------------------------- work orders

    /// <summary>
    /// Adds the work order of the linked documents and, except for quality documents, the
    /// sales order, customer and item of the work order position.
    /// </summary>
    private async Task AddWorkOrdersAsync(List<BatchTraceDocumentDto> documents, CancellationToken ct)
    {
        // Work order links come from ApplyDetail or from the appended BEAS documents.
        var linked = documents.Where(document => document.WorkOrderDocEntry is > 0).ToList();
        if (linked.Count == 0)
            return;

        var docEntries = linked.DistinctValues(document => document.WorkOrderDocEntry!.Value);
        var lines = linked.DistinctValues(document => document.WorkOrderLine ?? 0);
        var positions = await WorkOrderPositionsQuery(beasContext, docEntries, lines).ToListAsync(ct);
        Dictionary<(int DocEntry, int LineNumber), WorkOrderPositionRow> positionLookup = positions
            .GroupBy(position => (position.DocEntry, position.LineNumber))
            .ToDictionary(group => group.Key, group => group.First());

        foreach (var document in linked)
        {
            // The work order number is set even when no matching position is found.
            document.WorkOrder = document.WorkOrderDocEntry!.Value.ToString(CultureInfo.InvariantCulture);
            // Documents whose DocType equals QcBaseType keep their own card data and get only the
            // work order number.
            if (!positionLookup.TryGetValue(
                    (document.WorkOrderDocEntry!.Value, document.WorkOrderLine ?? 0),
                    out var position) || document.DocType == QcBaseType)
                continue;
            // This overwrites any card data taken from the log. A missing sales order becomes ""
            // instead of null.
            document.SalesOrder = position.SalesOrder?.Trim() ?? "";
            document.CardCode = position.CustomerId?.Trim();
            document.CardName = position.CustomerName?.Trim();
            document.BaseItemCode = position.ItemCode;
        }
    }

    /// <summary>
    /// Resolves the reporting persons to their display names; unknown persons fall back to the
    /// id itself.
    /// </summary>
    private async Task AddPersonnelNamesAsync(List<BatchTraceDocumentDto> documents, CancellationToken ct)
    {
        var ids = documents
            .Where(document => document.PersonnelId != null)
            .DistinctValues(document => document.PersonnelId);
        if (ids.Count == 0)
            return;
        // Keys are trimmed so that padded database ids match the trimmed PersonnelId set in
        // ApplyDetail.
        var names = (await beasContext.Personnel.AsNoTracking()
                .Where(person => ids.Contains(person.PersId))
                .Select(person => new { person.PersId, person.DisplayName })
                .ToListAsync(ct))
            .GroupBy(person => person.PersId.Trim())
            .ToDictionary(group => group.Key, group => group.First().DisplayName);
        foreach (var document in documents.Where(document => document.PersonnelId != null))
        {
            // Example: the id "P7" with no personnel row gets "P7" as its name.
            document.PersonnelName = names.GetValueOrDefault(document.PersonnelId!) ?? document.PersonnelId;
        }
    }

    /// <summary>
    /// Resolves the quality orders of the documents to their charge ids; a missing quality
    /// order is flagged as deleted and keeps its document entry as number.
    /// </summary>
    private async Task AddQcOrderNumbersAsync(List<BatchTraceDocumentDto> documents, CancellationToken ct)
    {
        // Documents that already have a QcOrder text are left as they are, both here and in the
        // loop below.
        var docEntries = documents
            .Where(document => document.QcOrderDocEntry is not null && document.QcOrder is null)
            .DistinctValues(document => document.QcOrderDocEntry!.Value);
        if (docEntries.Count == 0)
            return;
        var charges = (await beasContext.QcOrders.AsNoTracking()
                .Where(order => order.DocEntry != null && docEntries.Contains(order.DocEntry.Value))
                .Select(order => new { DocEntry = order.DocEntry!.Value, order.ChargeId })
                .ToListAsync(ct))
            .GroupBy(order => order.DocEntry)
            .ToDictionary(group => group.Key, group => group.First().ChargeId);
        foreach (var document in documents.Where(document => document.QcOrderDocEntry is not null && document.QcOrder is null))
        {
            var qcOrderDocEntry = document.QcOrderDocEntry!.Value;
            // Only a missing row counts as deleted. If the row exists with a null ChargeId, the
            // entry number is used as the text but the flag stays false.
            document.QcOrderDeleted = !charges.ContainsKey(qcOrderDocEntry);
            document.QcOrder = charges.GetValueOrDefault(qcOrderDocEntry)
                               ?? qcOrderDocEntry.ToString(CultureInfo.InvariantCulture);
        }
    }

    private static string? Truncate(string? text, int length)
    {
        // Null passes through unchanged. Example: a 350 character note with length 300 keeps its
        // first 300 characters.
        return text is not null && text.Length > length ? text[..length] : text;
    }
}
