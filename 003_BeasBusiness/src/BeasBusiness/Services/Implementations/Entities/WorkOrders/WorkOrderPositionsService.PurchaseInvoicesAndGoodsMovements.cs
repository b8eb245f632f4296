/*
 * Deferred, untracked queries over documents tied to a work order or its base documents. The four
 * goods-movement builders follow one pattern: filter lines by WoId and WoPosId, attach the header
 * for its number and date, and project into WorkOrderPositionGoodsMovementDto with a Kind label.
 * Their results therefore share one shape and differ only in which optional fields are filled. The
 * purchase-invoice builder instead selects lines by base document type and entry and projects them
 * into PurchaseLineRow.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.GoodsIssue;
using BeasBusiness.Models.GoodsReceipt;
using BeasBusiness.Models.StockTransfer;
using BeasBusiness.Models.TransferRequest;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.OData.Edm;
using System.Collections.Generic;
using System.Data.Common;
using System.Net.Http.Json;
using System.Transactions;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        /// <summary>
        /// Builds a deferred, untracked query of purchase invoice lines whose base document has the
        /// given type and whose entry is in the given set. An empty set yields no rows.
        /// </summary>
        internal IQueryable<PurchaseLineRow> BuildPurchaseInvoicesQuery(int baseType, IReadOnlyCollection<int> baseEntries)
        {
            var lines = beasContext.PurchaseInvoiceLines.AsNoTracking();
            var documents = beasContext.PurchaseInvoices.AsNoTracking();

            // Lines are joined to their invoice header on DocEntry. A line is kept only with the
            // given base type and a base entry in the given set, and only when its header's
            // Canceled flag is null or differs from CanceledFlag. The BaseEntry null check comes
            // before .Value, so lines without a base document drop out first.
            return lines
                .Join(documents, line => line.DocEntry, document => document.DocEntry, (line, document) => new { line, document })
                .Where(x => x.line.BaseType == baseType && x.line.BaseEntry != null && baseEntries.Contains(x.line.BaseEntry.Value) && (x.document.Canceled == null || x.document.Canceled != CanceledFlag))
                .Select(x => new PurchaseLineRow(PurchaseInvoiceKind, 0, false, x.document.DocEntry, x.document.DocNum, x.line.LineNum, x.line.VisOrder, x.document.CardCode, x.document.CardName, x.document.DocDate, x.line.InventoryQuantity, x.line.LineStatus, x.line.BaseType, x.line.BaseEntry, x.line.BaseLine, null));
        }

        /// <summary>
        /// Matches receipts to one production order line by order entry and line number; the header
        /// is reached through navigation rather than an explicit join.
        /// </summary>
        internal IQueryable<WorkOrderPositionGoodsMovementDto> BuildGoodsReceiptsQuery(int docEntry, int lineNumber)
        {
            // Only lines of this order and line number are taken; the header's number and date
            // come through the Header navigation, which EF turns into a join. A receipt line based
            // on IssueCancellationBaseType reports the document line it cancels, while other
            // receipts leave both Cancels fields null. A missing operation id becomes BomLineId 0.
            return beasContext.GoodsReceiptLines.AsNoTracking()
                .Where(l => l.WoId == docEntry && l.WoPosId == lineNumber)
                .Select(l => new WorkOrderPositionGoodsMovementDto
                {
                    Kind = "Receipt",
                    DocEntry = l.DocEntry,
                    DocNum = l.Header.DocNum,
                    LineNum = l.LineNum,
                    DocDate = l.Header.DocDate,
                    ItemCode = l.ItemCode,
                    ItemName = l.Description,
                    Quantity = l.Quantity,
                    BomLineId = l.WoOperationId ?? 0,
                    CancelsDocEntry = l.BeasBaseType == IssueCancellationBaseType ? l.BeasBaseDocEntry : null,
                    CancelsLineNum = l.BeasBaseType == IssueCancellationBaseType ? l.BeasBaseLine : null
                });
        }

        internal IQueryable<WorkOrderPositionGoodsMovementDto> BuildGoodsIssuesQuery(int docEntry, int lineNumber)
        {
            // Mirrors the receipt query with an explicit header join; here a line based on
            // ReceiptCancellationBaseType is the one that names what it cancels. The inner join
            // drops a line whose header is missing.
            return beasContext.GoodsIssueLines.AsNoTracking()
                .Where(l => l.WoId == docEntry && l.WoPosId == lineNumber)
                .Join(beasContext.GoodsIssues.AsNoTracking(), l => l.DocEntry, h => h.DocEntry, (l, h) => new WorkOrderPositionGoodsMovementDto
                {
                    Kind = "Issue",
                    DocEntry = l.DocEntry,
                    DocNum = h.DocNum,
                    LineNum = l.LineNum,
                    DocDate = h.DocDate,
                    ItemCode = l.ItemCode,
                    ItemName = l.Description,
                    Quantity = l.Quantity,
                    BomLineId = l.WoOperationId ?? 0,
                    CancelsDocEntry = l.BeasBaseType == ReceiptCancellationBaseType ? l.BeasBaseDocEntry : null,
                    CancelsLineNum = l.BeasBaseType == ReceiptCancellationBaseType ? l.BeasBaseLine : null
                });
        }

        /// <summary>
        /// Transfers carry both warehouses and no item name or reversal link.
        /// </summary>
        internal IQueryable<WorkOrderPositionGoodsMovementDto> BuildStockTransfersQuery(int docEntry, int lineNumber)
        {
            // The line's WarehouseCode is reported as ToWarehouseCode; lines without a header row
            // drop out of the inner join.
            return beasContext.StockTransferLines.AsNoTracking()
                .Where(l => l.WoId == docEntry && l.WoPosId == lineNumber)
                .Join(beasContext.StockTransfers.AsNoTracking(), l => l.DocEntry, h => h.DocEntry, (l, h) => new WorkOrderPositionGoodsMovementDto
                {
                    Kind = "Transfer",
                    DocEntry = l.DocEntry,
                    DocNum = h.DocNum,
                    LineNum = l.LineNum,
                    DocDate = h.DocDate,
                    ItemCode = l.ItemCode,
                    Quantity = l.Quantity,
                    BomLineId = l.WoOperationId ?? 0,
                    FromWarehouseCode = l.FromWarehouseCode,
                    ToWarehouseCode = l.WarehouseCode
                });
        }

        /// <summary>
        /// Same shape as transfers, plus a Closed flag that is true only for line status "C".
        /// </summary>
        internal IQueryable<WorkOrderPositionGoodsMovementDto> BuildTransferRequestsQuery(int docEntry, int lineNumber)
        {
            // A null line status gives Closed false, and the destination again comes from the
            // line's WarehouseCode.
            return beasContext.TransferRequestLines.AsNoTracking()
                .Where(l => l.WoId == docEntry && l.WoPosId == lineNumber)
                .Join(beasContext.TransferRequests.AsNoTracking(), l => l.DocEntry, h => h.DocEntry, (l, h) => new WorkOrderPositionGoodsMovementDto
                {
                    Kind = "TransferRequest",
                    DocEntry = l.DocEntry,
                    DocNum = h.DocNum,
                    LineNum = l.LineNum,
                    DocDate = h.DocDate,
                    ItemCode = l.ItemCode,
                    Quantity = l.Quantity,
                    BomLineId = l.WoOperationId ?? 0,
                    FromWarehouseCode = l.FromWarehouseCode,
                    ToWarehouseCode = l.WarehouseCode,
                    Closed = l.LineStatus == ClosedLineStatus
                });
        }
    }
}
