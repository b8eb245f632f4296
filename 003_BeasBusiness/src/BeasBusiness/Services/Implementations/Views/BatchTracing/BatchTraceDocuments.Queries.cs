/*
 * Lists the trace documents of one item and batch or serial number, and holds the database queries
 * that the other part of this class builds on. ListAsync resolves the system number when only the
 * distribution number is given. It then turns the inventory transaction log into postings and
 * completes those postings with time receipts and batch transfer types. Next it adds quality
 * orders and bin transfers read by distribution number. Last, it fills work orders, personnel
 * names and quality order numbers on the combined list. The static queries return untracked
 * IQueryables, so the filters and joins run in SQL when the caller materialises them.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.BatchTracing;
using BeasBusiness.Models.InventoryTransactionLog;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

/// <summary>
/// SQL queries of <see cref="BatchTraceDocuments"/>. The detail queries live in
/// <see cref="BatchTraceDocumentSources"/>.
/// </summary>
internal sealed partial class BatchTraceDocuments
{
    /// <summary>
    /// Both base type constants are compared with the trimmed BaseType of a BEAS detail in
    /// Postings. QcBaseType is also compared with a document's DocType in AddWorkOrdersAsync.
    /// </summary>
    private const string BatchTransferBaseType = "T";
    private const string QcBaseType = "QC";
    private const string BatchTransferDocType = "T";
    /// <summary>
    /// Maximum lengths applied by Truncate: batch notes are cut to 300 characters, and detail
    /// comments replacing them to 100.
    /// </summary>
    private const int BatchNotesLength = 300;
    private const int CommentsLength = 100;
    private readonly BeasDbContext beasContext;

    public BatchTraceDocuments(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// All documents of the item and batch/serial number, in no particular order.
    /// Per registered document only the first posting is taken.
    /// </summary>
    public async Task<IReadOnlyList<BatchTraceDocumentDto>> ListAsync(
        string itemCode,
        int? sysNumber,
        string distNumber,
        bool isSerial,
        CancellationToken ct)
    {
        // A missing system number yields no log postings. Quality orders and bin transfers are
        // still added because they are looked up by distNumber.
        var resolvedSysNumber = sysNumber ?? await SysNumberOfAsync(itemCode, distNumber, isSerial, ct);
        var postings = resolvedSysNumber is null
            ? []
            : await PostingsAsync(itemCode, resolvedSysNumber.Value, isSerial, ct);
        // These two steps must run before the documents are taken out of their postings. They read
        // SapDocType, SapDocEntry and IsBatchTransfer, which only Posting carries.
        await AddTimeReceiptsAsync(postings, ct);
        await AddBatchTransferTypesAsync(postings, ct);
        BatchTraceBeasPostings beasPostings = new(beasContext);
        var documents = postings.Select(posting => posting.Document).ToList();
        documents.AddRange(await beasPostings.QcOrdersAsync(itemCode, distNumber, ct));
        documents.AddRange(await beasPostings.BinTransfersAsync(itemCode, distNumber, ct));

        // These run over every document, including the quality orders and bin transfers just
        // appended. Each one changes the DTOs in place.
        await AddWorkOrdersAsync(documents, ct);
        await AddPersonnelNamesAsync(documents, ct);
        await AddQcOrderNumbersAsync(documents, ct);
        return documents;
    }

    // ----------------------------------------------------------------- log

    /// <summary>
    /// All log positions of the batch/serial with a quantity, in log order.
    /// </summary>
    internal static IQueryable<LogRow> LogRowsQuery(BeasDbContext context, string itemCode, int sysNumber)
    {
        var lines = context.InventoryTransactionLogLines.AsNoTracking();
        var logs = context.InventoryTransactionLogs.AsNoTracking();
        // An inner join, so a log line without a log header is dropped, as are lines with a null
        // or zero quantity. Ordering by LogEntry is required because Postings reads neighbouring
        // rows to find a transfer's target warehouse and to skip further positions of the same
        // document.
        return lines.Join(logs, itl => itl.LogEntry, log => log.LogEntry,
                (itl, log) => new { itl, log })
            .Where(x => x.itl.ItemCode == itemCode && x.itl.SysNumber == sysNumber
                        && x.itl.Quantity != null && x.itl.Quantity != 0)
            .OrderBy(x => x.itl.LogEntry)
            .Select(x => new LogRow
            {
                DocType = x.log.DocType,
                DocEntry = x.log.DocEntry,
                DocLine = x.log.DocLine,
                DocNum = x.log.DocNum,
                DocDate = x.log.DocDate,
                CardCode = x.log.CardCode,
                CardName = x.log.CardName,
                WhsCode = x.log.WarehouseCode,
                Quantity = x.itl.Quantity
            });
    }

    /// <summary>
    /// The quality orders created from the given base documents.
    /// </summary>
    internal static IQueryable<QcOrderBaseRow> QcOrdersByBaseQuery(
        BeasDbContext context, List<string> baseTypes, List<int> baseDocEntries)
    {
        // Both lists become SQL IN filters. Orders without a DocEntry or BaseDocEntry are
        // excluded, so the caller may read these values as set.
        return context.QcOrders.AsNoTracking()
            .Where(q => q.DocEntry != null && baseTypes.Contains(q.BaseType)
                        && q.BaseDocEntry != null && baseDocEntries.Contains(q.BaseDocEntry.Value))
            .Select(q => new QcOrderBaseRow
            {
                BaseType = q.BaseType,
                BaseDocEntry = q.BaseDocEntry,
                DocEntry = q.DocEntry
            });
    }

    /// <summary>
    /// The work order positions with one of the given document entries and one of the given
    /// lines, together with the customer data of their work order.
    /// </summary>
    internal static IQueryable<WorkOrderPositionRow> WorkOrderPositionsQuery(
        BeasDbContext context, List<int> docEntries, List<int> lines)
    {
        var positions = context.WorkOrdersPositions.AsNoTracking();
        var orders = context.WorkOrders.AsNoTracking();
        // Entries and lines are filtered separately, so a row can match an entry of one document
        // and a line of another. AddWorkOrdersAsync therefore looks up each exact (entry, line)
        // pair in the result.
        return positions.Join(orders, position => position.DocEntry, order => order.DocEntry,
                (position, order) => new { position, order })
            .Where(x => docEntries.Contains(x.position.DocEntry) && lines.Contains(x.position.LineNumber))
            .Select(x => new WorkOrderPositionRow
            {
                DocEntry = x.position.DocEntry,
                LineNumber = x.position.LineNumber,
                SalesOrder = x.order.SalesOrder,
                CustomerId = x.order.CustomerId,
                CustomerName = x.order.CustomerName,
                ItemCode = x.position.ItemCode
            });
    }
}
