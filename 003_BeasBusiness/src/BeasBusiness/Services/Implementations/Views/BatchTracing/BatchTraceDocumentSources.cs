/*
 * Turns a document type code plus lists of document entries and line numbers into an Entity
 * Framework query that returns header and line details in one shared DocumentDetailRow shape.
 * DocTypes lists the same twelve codes that the switch in DetailsQuery handles, so any code taken
 * from it reaches a case instead of the exception. For each type with lines, the header set is
 * inner-joined to its line set on DocEntry, filtered by the two lists and projected field by
 * field; inventory postings read only their header set. Queries are built without change tracking
 * and returned before they run, so the caller decides when they execute.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Models.Delivery;
using BeasBusiness.Models.GoodsIssue;
using BeasBusiness.Models.GoodsReceipt;
using BeasBusiness.Models.GoodsReceiptPO;
using BeasBusiness.Models.Invoice;
using BeasBusiness.Models.PurchaseInvoice;
using BeasBusiness.Models.PurchaseReturn;
using BeasBusiness.Models.SalesCreditMemo;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.SalesReturn;
using BeasBusiness.Models.StockTransfer;

namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

/// <summary>
/// Holds no mutable state, only constants and one read-only collection, so what a call returns
/// depends only on its arguments and the context passed in.
/// </summary>
internal static class BatchTraceDocumentSources
{
    /// <summary>
    /// These codes are the switch labels in DetailsQuery. They are not contiguous: 19 is skipped
    /// and the last code is far above the rest. Code must not use them as array indexes or as a
    /// numeric range; it checks membership through DocTypes or the switch.
    /// </summary>
    internal const int ArInvoice = 13;
    internal const int ArCreditMemo = 14;
    internal const int Delivery = 15;
    internal const int SalesReturn = 16;
    internal const int SalesOrder = 17;
    internal const int ApInvoice = 18;
    internal const int GoodsReceiptPO = 20;
    internal const int GoodsReturn = 21;
    internal const int GoodsReceipt = 59;
    internal const int GoodsIssue = 60;
    internal const int StockTransfer = 67;
    /// <summary>
    /// InventoryPosting is the only code whose query reads no line set; its case comes last in the
    /// switch.
    /// </summary>
    internal const int InventoryPosting = 10000071;

    /// <summary>
    /// Lists exactly the twelve codes that DetailsQuery has a case for. A code added to only one of
    /// the two places either makes the switch throw for a listed type or leaves a handled type out
    /// of this list.
    /// </summary>
    internal static readonly IReadOnlyCollection<int> DocTypes =
    [
        ArInvoice, ArCreditMemo, Delivery, SalesReturn, SalesOrder, ApInvoice, GoodsReceiptPO,
        GoodsReturn, GoodsReceipt, GoodsIssue, StockTransfer, InventoryPosting
    ];

    internal static IQueryable<DocumentDetailRow> DetailsQuery(BeasDbContext context,
        int docType, List<int> docEntries, List<int> lines)
    {
        // Each case returns an IQueryable bound to the given context, so nothing reaches the
        // database until the caller enumerates it, and the context must still be open at that
        // point.
        switch (docType)
        {
            case ArInvoice:
                // An inner join: an invoice header with no line rows, or a line whose DocEntry
                // matches no header, produces nothing. DocEntry is copied from the line, which
                // equals the header value through the join key. ItemVersion comes from the line's
                // UBeasVer here, as in the sales order case; every other case with lines uses
                // Version.
                return context.Invoices.AsNoTracking()
                    .Join(context.InvoiceLines.AsNoTracking(),
                        header => header.DocEntry, line => line.DocEntry,
                        (header, line) => new { header, line })
                    .Where(ht => docEntries.Contains(ht.header.DocEntry) &&
                                 lines.Contains(ht.line.LineNum))
                    .Select(ht => new DocumentDetailRow
                    {
                        DocEntry = ht.line.DocEntry,
                        LineNum = ht.line.LineNum,
                        DocNum = ht.header.DocNum,
                        Reference2 = ht.header.Reference2,
                        Comments = ht.header.Comments,
                        PersonnelId = ht.header.PersonnelId,
                        Station = ht.header.Station,
                        BeasVersion = ht.header.BeasVersion,
                        WoDocEntry = ht.line.WoId,
                        WoLine = ht.line.WoPosId,
                        BomPosition = ht.line.WoOperationId,
                        BaseType = ht.line.BeasBaseType,
                        BaseDocEntry = ht.line.BeasBaseDocEntry,
                        ItemVersion = ht.line.UBeasVer
                    });

            case ArCreditMemo:
                // Credit memos join SalesCreditMemos to SalesCreditMemoLines. The projection is
                // the same as in the invoice case, except that ItemVersion is read from the line's
                // Version.
                return context.SalesCreditMemos.AsNoTracking()
                    .Join(context.SalesCreditMemoLines.AsNoTracking(),
                        header => header.DocEntry, line => line.DocEntry,
                        (header, line) => new { header, line })
                    .Where(ht => docEntries.Contains(ht.header.DocEntry) &&
                                 lines.Contains(ht.line.LineNum))
                    .Select(ht => new DocumentDetailRow
                    {
                        DocEntry = ht.line.DocEntry,
                        LineNum = ht.line.LineNum,
                        DocNum = ht.header.DocNum,
                        Reference2 = ht.header.Reference2,
                        Comments = ht.header.Comments,
                        PersonnelId = ht.header.PersonnelId,
                        Station = ht.header.Station,
                        BeasVersion = ht.header.BeasVersion,
                        WoDocEntry = ht.line.WoId,
                        WoLine = ht.line.WoPosId,
                        BomPosition = ht.line.WoOperationId,
                        BaseType = ht.line.BeasBaseType,
                        BaseDocEntry = ht.line.BeasBaseDocEntry,
                        ItemVersion = ht.line.Version
                    });

            case Delivery:
                // Deliveries join DeliveryLines the same way. A requested LineNum that a delivery
                // does not have gives no row for that delivery and raises no error.
                return context.Deliveries.AsNoTracking()
                    .Join(context.DeliveryLines.AsNoTracking(),
                        header => header.DocEntry, line => line.DocEntry,
                        (header, line) => new { header, line })
                    .Where(ht => docEntries.Contains(ht.header.DocEntry) &&
                                 lines.Contains(ht.line.LineNum))
                    .Select(ht => new DocumentDetailRow
                    {
                        DocEntry = ht.line.DocEntry,
                        LineNum = ht.line.LineNum,
                        DocNum = ht.header.DocNum,
                        Reference2 = ht.header.Reference2,
                        Comments = ht.header.Comments,
                        PersonnelId = ht.header.PersonnelId,
                        Station = ht.header.Station,
                        BeasVersion = ht.header.BeasVersion,
                        WoDocEntry = ht.line.WoId,
                        WoLine = ht.line.WoPosId,
                        BomPosition = ht.line.WoOperationId,
                        BaseType = ht.line.BeasBaseType,
                        BaseDocEntry = ht.line.BeasBaseDocEntry,
                        ItemVersion = ht.line.Version
                    });

            case SalesReturn:
                // In every case with lines, the line's WoId, WoPosId and WoOperationId are renamed
                // to WoDocEntry, WoLine and BomPosition. Consumers therefore read one set of
                // names, whichever source set a row came from.
                return context.SalesReturns.AsNoTracking()
                    .Join(context.SalesReturnLines.AsNoTracking(),
                        header => header.DocEntry, line => line.DocEntry,
                        (header, line) => new { header, line })
                    .Where(ht => docEntries.Contains(ht.header.DocEntry) &&
                                 lines.Contains(ht.line.LineNum))
                    .Select(ht => new DocumentDetailRow
                    {
                        DocEntry = ht.line.DocEntry,
                        LineNum = ht.line.LineNum,
                        DocNum = ht.header.DocNum,
                        Reference2 = ht.header.Reference2,
                        Comments = ht.header.Comments,
                        PersonnelId = ht.header.PersonnelId,
                        Station = ht.header.Station,
                        BeasVersion = ht.header.BeasVersion,
                        WoDocEntry = ht.line.WoId,
                        WoLine = ht.line.WoPosId,
                        BomPosition = ht.line.WoOperationId,
                        BaseType = ht.line.BeasBaseType,
                        BaseDocEntry = ht.line.BeasBaseDocEntry,
                        ItemVersion = ht.line.Version
                    });

            case SalesOrder:
                // Sales orders read their version from UBeasVer, matching only the invoice case; a
                // change to the version column has to be made in both places.
                return context.SalesOrders.AsNoTracking()
                    .Join(context.SalesOrderLines.AsNoTracking(),
                        header => header.DocEntry, line => line.DocEntry,
                        (header, line) => new { header, line })
                    .Where(ht => docEntries.Contains(ht.header.DocEntry) &&
                                 lines.Contains(ht.line.LineNum))
                    .Select(ht => new DocumentDetailRow
                    {
                        DocEntry = ht.line.DocEntry,
                        LineNum = ht.line.LineNum,
                        DocNum = ht.header.DocNum,
                        Reference2 = ht.header.Reference2,
                        Comments = ht.header.Comments,
                        PersonnelId = ht.header.PersonnelId,
                        Station = ht.header.Station,
                        BeasVersion = ht.header.BeasVersion,
                        WoDocEntry = ht.line.WoId,
                        WoLine = ht.line.WoPosId,
                        BomPosition = ht.line.WoOperationId,
                        BaseType = ht.line.BeasBaseType,
                        BaseDocEntry = ht.line.BeasBaseDocEntry,
                        ItemVersion = ht.line.UBeasVer
                    });

            case ApInvoice:
                // Header fields such as Comments, Station and PersonnelId repeat on every returned
                // line of the same purchase invoice, because each joined row carries a copy of its
                // header.
                return context.PurchaseInvoices.AsNoTracking()
                    .Join(context.PurchaseInvoiceLines.AsNoTracking(),
                        header => header.DocEntry, line => line.DocEntry,
                        (header, line) => new { header, line })
                    .Where(ht => docEntries.Contains(ht.header.DocEntry) &&
                                 lines.Contains(ht.line.LineNum))
                    .Select(ht => new DocumentDetailRow
                    {
                        DocEntry = ht.line.DocEntry,
                        LineNum = ht.line.LineNum,
                        DocNum = ht.header.DocNum,
                        Reference2 = ht.header.Reference2,
                        Comments = ht.header.Comments,
                        PersonnelId = ht.header.PersonnelId,
                        Station = ht.header.Station,
                        BeasVersion = ht.header.BeasVersion,
                        WoDocEntry = ht.line.WoId,
                        WoLine = ht.line.WoPosId,
                        BomPosition = ht.line.WoOperationId,
                        BaseType = ht.line.BeasBaseType,
                        BaseDocEntry = ht.line.BeasBaseDocEntry,
                        ItemVersion = ht.line.Version
                    });

            case GoodsReceiptPO:
                // GoodsReceiptPO reads GoodsReceiptPOs and its own line set. These are separate
                // from the GoodsReceipts sets used under the GoodsReceipt code further down.
                return context.GoodsReceiptPOs.AsNoTracking()
                    .Join(context.GoodsReceiptPOLines.AsNoTracking(),
                        header => header.DocEntry, line => line.DocEntry,
                        (header, line) => new { header, line })
                    .Where(ht => docEntries.Contains(ht.header.DocEntry) &&
                                 lines.Contains(ht.line.LineNum))
                    .Select(ht => new DocumentDetailRow
                    {
                        DocEntry = ht.line.DocEntry,
                        LineNum = ht.line.LineNum,
                        DocNum = ht.header.DocNum,
                        Reference2 = ht.header.Reference2,
                        Comments = ht.header.Comments,
                        PersonnelId = ht.header.PersonnelId,
                        Station = ht.header.Station,
                        BeasVersion = ht.header.BeasVersion,
                        WoDocEntry = ht.line.WoId,
                        WoLine = ht.line.WoPosId,
                        BomPosition = ht.line.WoOperationId,
                        BaseType = ht.line.BeasBaseType,
                        BaseDocEntry = ht.line.BeasBaseDocEntry,
                        ItemVersion = ht.line.Version
                    });

            case GoodsReturn:
                // The GoodsReturn code reads the purchase return sets, PurchaseReturns and
                // PurchaseReturnLines.
                return context.PurchaseReturns.AsNoTracking()
                    .Join(context.PurchaseReturnLines.AsNoTracking(),
                        header => header.DocEntry, line => line.DocEntry,
                        (header, line) => new { header, line })
                    .Where(ht => docEntries.Contains(ht.header.DocEntry) &&
                                 lines.Contains(ht.line.LineNum))
                    .Select(ht => new DocumentDetailRow
                    {
                        DocEntry = ht.line.DocEntry,
                        LineNum = ht.line.LineNum,
                        DocNum = ht.header.DocNum,
                        Reference2 = ht.header.Reference2,
                        Comments = ht.header.Comments,
                        PersonnelId = ht.header.PersonnelId,
                        Station = ht.header.Station,
                        BeasVersion = ht.header.BeasVersion,
                        WoDocEntry = ht.line.WoId,
                        WoLine = ht.line.WoPosId,
                        BomPosition = ht.line.WoOperationId,
                        BaseType = ht.line.BeasBaseType,
                        BaseDocEntry = ht.line.BeasBaseDocEntry,
                        ItemVersion = ht.line.Version
                    });

            case GoodsReceipt:
                // GoodsReceipt uses GoodsReceipts and GoodsReceiptLines, with the same filter and
                // projection as the other cases with lines.
                return context.GoodsReceipts.AsNoTracking()
                    .Join(context.GoodsReceiptLines.AsNoTracking(),
                        header => header.DocEntry, line => line.DocEntry,
                        (header, line) => new { header, line })
                    .Where(ht => docEntries.Contains(ht.header.DocEntry) &&
                                 lines.Contains(ht.line.LineNum))
                    .Select(ht => new DocumentDetailRow
                    {
                        DocEntry = ht.line.DocEntry,
                        LineNum = ht.line.LineNum,
                        DocNum = ht.header.DocNum,
                        Reference2 = ht.header.Reference2,
                        Comments = ht.header.Comments,
                        PersonnelId = ht.header.PersonnelId,
                        Station = ht.header.Station,
                        BeasVersion = ht.header.BeasVersion,
                        WoDocEntry = ht.line.WoId,
                        WoLine = ht.line.WoPosId,
                        BomPosition = ht.line.WoOperationId,
                        BaseType = ht.line.BeasBaseType,
                        BaseDocEntry = ht.line.BeasBaseDocEntry,
                        ItemVersion = ht.line.Version
                    });

            case GoodsIssue:
                // GoodsIssue uses GoodsIssues and GoodsIssueLines; ItemVersion comes from the
                // line's Version.
                return context.GoodsIssues.AsNoTracking()
                    .Join(context.GoodsIssueLines.AsNoTracking(),
                        header => header.DocEntry, line => line.DocEntry,
                        (header, line) => new { header, line })
                    .Where(ht => docEntries.Contains(ht.header.DocEntry) &&
                                 lines.Contains(ht.line.LineNum))
                    .Select(ht => new DocumentDetailRow
                    {
                        DocEntry = ht.line.DocEntry,
                        LineNum = ht.line.LineNum,
                        DocNum = ht.header.DocNum,
                        Reference2 = ht.header.Reference2,
                        Comments = ht.header.Comments,
                        PersonnelId = ht.header.PersonnelId,
                        Station = ht.header.Station,
                        BeasVersion = ht.header.BeasVersion,
                        WoDocEntry = ht.line.WoId,
                        WoLine = ht.line.WoPosId,
                        BomPosition = ht.line.WoOperationId,
                        BaseType = ht.line.BeasBaseType,
                        BaseDocEntry = ht.line.BeasBaseDocEntry,
                        ItemVersion = ht.line.Version
                    });

            case StockTransfer:
                // StockTransfer joins StockTransfers to StockTransferLines and maps the same
                // fields as the other cases with lines.
                return context.StockTransfers.AsNoTracking()
                    .Join(context.StockTransferLines.AsNoTracking(),
                        header => header.DocEntry, line => line.DocEntry,
                        (header, line) => new { header, line })
                    .Where(ht => docEntries.Contains(ht.header.DocEntry) &&
                                 lines.Contains(ht.line.LineNum))
                    .Select(ht => new DocumentDetailRow
                    {
                        DocEntry = ht.line.DocEntry,
                        LineNum = ht.line.LineNum,
                        DocNum = ht.header.DocNum,
                        Reference2 = ht.header.Reference2,
                        Comments = ht.header.Comments,
                        PersonnelId = ht.header.PersonnelId,
                        Station = ht.header.Station,
                        BeasVersion = ht.header.BeasVersion,
                        WoDocEntry = ht.line.WoId,
                        WoLine = ht.line.WoPosId,
                        BomPosition = ht.line.WoOperationId,
                        BaseType = ht.line.BeasBaseType,
                        BaseDocEntry = ht.line.BeasBaseDocEntry,
                        ItemVersion = ht.line.Version
                    });

            // The lines argument is not used here. Each header whose DocEntry is requested comes
            // back as one row, whatever line numbers were passed and even when that list is empty.
            // LineNum, Reference2 and the work-order, base-document and item-version fields are
            // never assigned, so they keep whatever value DocumentDetailRow starts them with.
            case InventoryPosting:
                // Inventory posting has no document lines; its header matches on DocEntry alone.
                return context.InventoryPostings.AsNoTracking()
                    .Where(header => docEntries.Contains(header.DocEntry))
                    .Select(header => new DocumentDetailRow
                    {
                        DocEntry = header.DocEntry,
                        DocNum = header.DocNum,
                        Comments = header.Comments,
                        PersonnelId = header.PersonnelId,
                        Station = header.Station,
                        BeasVersion = header.BeasVersion
                    });

            // Any code outside the twelve cases throws as soon as DetailsQuery is called, not
            // later when a query would be enumerated. The exception carries the code that was
            // passed in.
            default:
                throw new ArgumentOutOfRangeException(nameof(docType), docType,
                    "No document details are read for this type.");
        }
    }
}
