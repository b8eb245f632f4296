/*
 * Builds the read-only queries that batch tracing composes and runs: candidate batches and serials
 * for a number, their master rows, deliveries, the allocation links between parent and child
 * numbers with the quantities and positions behind them, and the QC orders of one batch. Every
 * method returns an IQueryable, so nothing reaches the database until the caller enumerates it.
 * Log lines are the common thread: LogEntry ties a line to its header, and the header's DocEntry
 * and DocLine, filtered by document type, point at the delivery, issue or receipt line. Where only
 * an item and number are known, the batch table is tried before the serial table.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BatchTracing;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

// The queries the batch tracing classes call: start candidates, masters, deliveries, the
// wo-links and the QC orders of a batch, read from OBTN/OSRN, OITL/ITL1, ODLN/DLN1, the
// work-order allocations and BEAS_QSCHARGE.

public partial class BatchTracingService
{
    /// <summary>The batches (OBTN) with the number, of the item when one is given.</summary>
    internal static IQueryable<BatchTraceStartDto> BatchCandidatesQuery(BeasDbContext context, string? itemCode, string number)
    {
        // Without an item code, every item that has a batch with this number is returned, ordered
        // by item and then AbsEntry. OnHand is a subquery that adds up the Quantity of every log
        // line of the item and system number, across all warehouses and documents, and gives 0
        // when there are none.
        return context.BatchNumbers.AsNoTracking()
            .Where(b => b.DistNumber == number && (itemCode == null || b.ItemCode == itemCode))
            .Join(context.Items.AsNoTracking(), b => b.ItemCode, item => item.ItemCode, (b, item) => new { b, item })
            .OrderBy(x => x.b.ItemCode).ThenBy(x => x.b.AbsEntry)
            .Select(x => new BatchTraceStartDto
            {
                ItemCode = x.b.ItemCode!,
                ItemName = x.item.ItemName,
                DistNumber = x.b.DistNumber!,
                SysNumber = x.b.SysNumber ?? 0,
                AbsEntry = x.b.AbsEntry,
                Status = x.b.Status,
                OnHand = context.InventoryTransactionLogLines
                    .Where(l => l.ItemCode == x.b.ItemCode && l.SysNumber == x.b.SysNumber)
                    .Sum(l => l.Quantity) ?? 0,
                InventoryUoM = x.item.InventoryUoMCode
            });
    }

    /// <summary>The serial numbers (OSRN) with the number, of the item when one is given.</summary>
    internal static IQueryable<BatchTraceStartDto> SerialCandidatesQuery(BeasDbContext context, string? itemCode, string number)
    {
        // Mirrors the batch query over the serial table, with the same optional item filter, the
        // same ordering and the same OnHand sum of log-line quantities, which is 0 when there are
        // none.
        return context.SerialNumbers.AsNoTracking()
            .Where(s => s.DistNumber == number && (itemCode == null || s.ItemCode == itemCode))
            .Join(context.Items.AsNoTracking(), s => s.ItemCode, item => item.ItemCode, (s, item) => new { s, item })
            .OrderBy(x => x.s.ItemCode).ThenBy(x => x.s.AbsEntry)
            .Select(x => new BatchTraceStartDto
            {
                ItemCode = x.s.ItemCode!,
                ItemName = x.item.ItemName,
                DistNumber = x.s.DistNumber!,
                SysNumber = x.s.SysNumber ?? 0,
                AbsEntry = x.s.AbsEntry,
                Status = x.s.Status,
                OnHand = context.InventoryTransactionLogLines
                    .Where(l => l.ItemCode == x.s.ItemCode && l.SysNumber == x.s.SysNumber)
                    .Sum(l => l.Quantity) ?? 0,
                InventoryUoM = x.item.InventoryUoMCode
            });
    }
}

internal sealed partial class BatchTraceNodeDetails
{
    /// <summary>
    /// The item list and the number list are tested separately, not as pairs. Asking for (A, 1) and
    /// (B, 2) also returns batch 2 of A when it exists, so exact pairs must be matched again
    /// afterwards. Only the batch table is read, and empty lists return no rows.
    /// </summary>
    internal static IQueryable<NodeMasterRow> BatchMastersQuery(
        BeasDbContext context, List<string> itemCodes, List<string> distNumbers)
    {
        return context.BatchNumbers
            .AsNoTracking()
            .Where(batch => itemCodes.Contains(batch.ItemCode!) && distNumbers.Contains(batch.DistNumber!))
            .Select(batch => new NodeMasterRow
            {
                ItemCode = batch.ItemCode,
                DistNumber = batch.DistNumber,
                AbsEntry = batch.AbsEntry,
                SysNumber = batch.SysNumber,
                MnfSerial = batch.MnfSerial,
                Version = batch.Version,
                Status = batch.Status,
            });
    }

    /// <summary>The delivery lines (ODLN/DLN1) that moved the given items and system numbers.</summary>
    internal static IQueryable<NodeDeliveryRow> DeliveriesQuery(
        BeasDbContext context, List<string> itemCodes, List<int> sysNumbers)
    {
        // The log line joins to its header, the header to the delivery line through DocEntry and
        // DocLine = LineNum, and that line to its delivery. The joins match numbers only, so the
        // DocType filter is what keeps logs of other document kinds with the same DocEntry and
        // line out. Log lines without a system number are dropped before .Value is read.
        return from itl in context.InventoryTransactionLogLines.AsNoTracking()
               join log in context.InventoryTransactionLogs.AsNoTracking() on itl.LogEntry equals log.LogEntry
               join line in context.DeliveryLines.AsNoTracking()
                   on new { log.DocEntry, Line = log.DocLine } equals new { line.DocEntry, Line = line.LineNum }
               join doc in context.Deliveries.AsNoTracking() on line.DocEntry equals doc.DocEntry
               where log.DocType == DeliveryDocType && itemCodes.Contains(itl.ItemCode!)
                     && itl.SysNumber != null && sysNumbers.Contains(itl.SysNumber.Value)
               select new NodeDeliveryRow
               {
                   // One row per log line: a delivery line that shipped two batches gives two rows
                   // with the same document and line, each with its own SysNumber and Quantity,
                   // not summed.
                   DocEntry = doc.DocEntry,
                   DocNum = doc.DocNum,
                   DocDate = doc.DocDate,
                   CardCode = doc.CardCode,
                   CardName = doc.CardName,
                   Address = doc.Address,
                   Address2 = doc.Address2,
                   LineNum = line.LineNum,
                   VisOrder = line.VisOrder,
                   ItemCode = itl.ItemCode,
                   SysNumber = itl.SysNumber,
                   Quantity = itl.Quantity
               };
    }
}

internal sealed partial class BatchTraceLinks
{
    /// <summary>The allocation rows whose parent is one of the items and numbers, with the child's system number.</summary>
    private static IQueryable<DirectLinkRow> DirectLinksQuery(
        BeasDbContext context, bool madeFrom, List<string> items, List<string> distNumbers)
    {
        // Parent item and number are filtered separately here too. ChildSysNumber tries the batch
        // table first; FirstOrDefault of the nullable SysNumber is null when no batch matches, so
        // ?? falls through to the serial table, and it stays null when neither has the number.
        return AllocationSides(context, madeFrom)
            .Where(side => items.Contains(side.ParentItemCode!) && distNumbers.Contains(side.ParentDistNumber!))
            .Select(side => new DirectLinkRow
            {
                RunningNumber = side.RunningNumber,
                ParentItemCode = side.ParentItemCode,
                ParentDistNumber = side.ParentDistNumber,
                ChildItemCode = side.ChildItemCode,
                ChildDistNumber = side.ChildDistNumber,
                ChildSysNumber = context.BatchNumbers
                    .Where(b => b.ItemCode == side.ChildItemCode && b.DistNumber == side.ChildDistNumber)
                    .Select(b => b.SysNumber).FirstOrDefault()
                    ?? context.SerialNumbers
                        .Where(s => s.ItemCode == side.ChildItemCode && s.DistNumber == side.ChildDistNumber)
                        .Select(s => s.SysNumber).FirstOrDefault(),
                LinkedDocEntry = side.LinkedDocEntry,
                LinkedLine = side.LinkedLine
            });
    }

    /// <summary>
    /// The logged quantities of the linked documents: made-from reads the issue lines the
    /// allocation is based on; used-in reads the receipts of the linked work-order line.
    /// </summary>
    private static IQueryable<LinkedQuantityRow> LinkedQuantitiesQuery(
        BeasDbContext context, bool madeFrom, List<int> docEntries, List<int> lines,
        List<string?> itemCodes, List<int> sysNumbers)
    {
        // Shared base for both directions: log lines with their headers, limited to the given
        // items and non-null system numbers. Each branch below adds its document-type filter and
        // projection before anything runs.
        var logged = from itl in context.InventoryTransactionLogLines.AsNoTracking()
                     join log in context.InventoryTransactionLogs.AsNoTracking() on itl.LogEntry equals log.LogEntry
                     where itemCodes.Contains(itl.ItemCode) && itl.SysNumber != null && sysNumbers.Contains(itl.SysNumber.Value)
                     select new { itl, log };
        // Here docEntries and lines are the issue document's own keys, compared with the header
        // directly; in the used-in branch they are work-order keys reached through the receipt
        // line. Both lists are matched independently, so any listed DocEntry with any listed line
        // qualifies.
        if (madeFrom)
        {
            return logged
                .Where(x => x.log.DocType == IssueDocType && docEntries.Contains(x.log.DocEntry) && lines.Contains(x.log.DocLine))
                .Select(x => new LinkedQuantityRow
                {
                    DocEntry = x.log.DocEntry,
                    Line = x.log.DocLine,
                    ItemCode = x.itl.ItemCode,
                    SysNumber = x.itl.SysNumber,
                    Quantity = x.itl.Quantity
                });
        }

        // The row reports the receipt line's WoDocEntry and WoLine instead of the receipt's own
        // keys, so DocEntry and Line are in the same terms as the lists it was filtered by.
        return from x in logged
               join receipt in WorkOrderLines(context, ReceiptDocType)
                   on new { x.log.DocEntry, Line = x.log.DocLine } equals new { receipt.DocEntry, Line = receipt.LineNum }
               where x.log.DocType == ReceiptDocType
                     && docEntries.Contains(receipt.WoDocEntry!.Value) && lines.Contains(receipt.WoLine!.Value)
               select new LinkedQuantityRow
               {
                   DocEntry = receipt.WoDocEntry,
                   Line = receipt.WoLine,
                   ItemCode = x.itl.ItemCode,
                   SysNumber = x.itl.SysNumber,
                   Quantity = x.itl.Quantity
               };
    }

    /// <summary>
    /// The work-order positions a node's batch was posted at: made-from reads where it was
    /// received, used-in where it was issued.
    /// </summary>
    private static IQueryable<NodePositionRow> NodePositionsQuery(
        BeasDbContext context, bool madeFrom, List<string> items, List<int> sysNumbers)
    {
        // One document type drives both the work-order line source and the log filter, so receipt
        // logs only join receipt lines and issue logs only issue lines.
        var docType = madeFrom ? ReceiptDocType : IssueDocType;
        // One row per matching log line, so a batch posted twice on the same position yields that
        // position twice.
        return from itl in context.InventoryTransactionLogLines.AsNoTracking()
               join log in context.InventoryTransactionLogs.AsNoTracking() on itl.LogEntry equals log.LogEntry
               join line in WorkOrderLines(context, docType)
                   on new { log.DocEntry, Line = log.DocLine } equals new { line.DocEntry, Line = line.LineNum }
               where log.DocType == docType && items.Contains(itl.ItemCode!)
                     && itl.SysNumber != null && sysNumbers.Contains(itl.SysNumber.Value)
               select new NodePositionRow
               {
                   ItemCode = itl.ItemCode,
                   SysNumber = itl.SysNumber,
                   WoDocEntry = line.WoDocEntry,
                   WoLine = line.WoLine
               };
    }

    /// <summary>
    /// The batches posted at the given work-order positions the other way: made-from reads the
    /// issued components, used-in the received products.
    /// </summary>
    private static IQueryable<PositionBatchRow> PositionBatchesQuery(
        BeasDbContext context, bool madeFrom, List<int> documents, List<int> lines)
    {
        // The type is the reverse of NodePositionsQuery for the same flag. Made-from example:
        // NodePositionsQuery finds the position where a product batch was received, and this query
        // reads the issues on that position, the component batches; used-in swaps both steps.
        var docType = madeFrom ? IssueDocType : ReceiptDocType;
        return from line in WorkOrderLines(context, docType)
               join log in context.InventoryTransactionLogs.AsNoTracking()
                   on new { line.DocEntry, Line = line.LineNum } equals new { log.DocEntry, Line = log.DocLine }
               join itl in context.InventoryTransactionLogLines.AsNoTracking() on log.LogEntry equals itl.LogEntry
               where log.DocType == docType
                     && documents.Contains(line.WoDocEntry!.Value) && lines.Contains(line.WoLine!.Value)
               select new PositionBatchRow
               {
                   // LogEntry keeps separate postings apart. DistNumber falls back from the batch
                   // table to the serial table and stays null when the system number is in
                   // neither.
                   LogEntry = itl.LogEntry,
                   WoDocEntry = line.WoDocEntry,
                   WoLine = line.WoLine,
                   ItemCode = itl.ItemCode,
                   SysNumber = itl.SysNumber,
                   DistNumber = context.BatchNumbers
                       .Where(b => b.ItemCode == itl.ItemCode && b.SysNumber == itl.SysNumber)
                       .Select(b => b.DistNumber).FirstOrDefault()
                       ?? context.SerialNumbers
                           .Where(s => s.ItemCode == itl.ItemCode && s.SysNumber == itl.SysNumber)
                           .Select(s => s.DistNumber).FirstOrDefault(),
                   Quantity = itl.Quantity
               };
    }
}

internal sealed partial class BatchTraceBeasPostings
{
    /// <summary>The quality orders (BEAS_QSCHARGE) of the item and batch, with the customer's name.</summary>
    internal static IQueryable<QcOrderDocumentRow> QcOrderDocumentsQuery(
        BeasDbContext context, string itemCode, string distNumber)
    {
        // The filter runs before the join, and the group join with DefaultIfEmpty is a left join:
        // a QC order whose CardCode matches no business partner still comes back, with CardName
        // null.
        return from qc in context.QcOrders.AsNoTracking()
               where qc.ItemCode == itemCode && qc.BatchNumber == distNumber
               join bp in context.BusinessPartners.AsNoTracking() on qc.CardCode equals bp.CardCode into bps
               from bp in bps.DefaultIfEmpty()
               orderby qc.ChargeId, qc.DocumentNumber, qc.NodeId
               select new QcOrderDocumentRow
               {
                   DocEntry = qc.DocEntry,
                   ChargeId = qc.ChargeId,
                   DocumentNumber = qc.DocumentNumber,
                   NodeId = qc.NodeId,
                   WhsCode = qc.OriginalWarehouse,
                   WoDocEntry = qc.ProductionDocEntry,
                   WoLine = qc.ProductionPositionId,
                   BomPosition = qc.ProductionPosId,
                   CardCode = qc.CardCode,
                   CardName = bp == null ? null : bp.CardName,
                   Quantity = qc.Quantity,
                   Station = qc.Station,
                   BeasVersion = qc.Version,
                   MeasuredAt = qc.ProducedDate,
                   InspectionFlag = qc.ClosedFlag,
                   Release = qc.Release
               };
    }
}
