/*
 * Builds two untracked, deferred database queries that turn purchase document lines into
 * PurchaseLineRow records: goods receipt lines based on given purchase orders, and purchase return
 * lines based on given documents of a chosen type. Each query inner-joins lines to their header by
 * DocEntry, keeps only lines whose base reference matches, and drops headers flagged as canceled.
 * Nothing runs until the caller enumerates the result.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Models.GoodsReceiptPO;
using BeasBusiness.Models.PurchaseReturn;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    /// <summary>
    /// Only receipt lines with BaseType equal to PurchaseOrderObjectType and a non-null BaseEntry
    /// in orderEntries are kept, so an empty orderEntries yields no rows.
    /// </summary>
    internal IQueryable<PurchaseLineRow> BuildPurchaseReceiptsQuery(IReadOnlyCollection<int> orderEntries)
    {
        // AsNoTracking keeps the read-only rows out of the context's change tracker.
        var lines = beasContext.GoodsReceiptPOLines.AsNoTracking();
        var receipts = beasContext.GoodsReceiptPOs.AsNoTracking();

        // Lines without a matching header are dropped by the inner join, and a header whose
        // Canceled is null counts as not canceled.
        return lines
            .Join(receipts, line => line.DocEntry, receipt => receipt.DocEntry, (line, receipt) => new
            {
                line,
                receipt
            })
            .Where(x =>
                x.line.BaseType == PurchaseOrderObjectType &&
                x.line.BaseEntry != null &&
                orderEntries.Contains(x.line.BaseEntry.Value) &&
                (x.receipt.Canceled == null || x.receipt.Canceled != CanceledFlag))
            .Select(x => new PurchaseLineRow(
                GoodsReceiptKind,
                0,
                false,
                x.receipt.DocEntry,
                x.receipt.DocNum,
                x.line.LineNum,
                x.line.VisOrder,
                x.receipt.CardCode,
                x.receipt.CardName,
                x.receipt.DocDate,
                x.line.InventoryQuantity,
                x.line.LineStatus,
                x.line.BaseType,
                x.line.BaseEntry,
                x.line.BaseLine,
                null));
    }

    /// <summary>
    /// Same shape as the receipt query, but the base document type is passed in rather than fixed,
    /// and the rows carry PurchaseReturnKind.
    /// </summary>
    internal IQueryable<PurchaseLineRow> BuildPurchaseReturnsQuery(int baseType, IReadOnlyCollection<int> baseEntries)
    {
        var lines = beasContext.PurchaseReturnLines.AsNoTracking();
        var documents = beasContext.PurchaseReturns.AsNoTracking();

        // A return line qualifies only if its BaseType equals baseType and its BaseEntry is in
        // baseEntries.
        return lines
            .Join(documents, line => line.DocEntry, document => document.DocEntry, (line, document) => new
            {
                line,
                document
            })
            .Where(x =>
                x.line.BaseType == baseType &&
                x.line.BaseEntry != null &&
                baseEntries.Contains(x.line.BaseEntry.Value) &&
                (x.document.Canceled == null || x.document.Canceled != CanceledFlag))
            .Select(x => new PurchaseLineRow(
                PurchaseReturnKind,
                0,
                false,
                x.document.DocEntry,
                x.document.DocNum,
                x.line.LineNum,
                x.line.VisOrder,
                x.document.CardCode,
                x.document.CardName,
                x.document.DocDate,
                x.line.InventoryQuantity,
                x.line.LineStatus,
                x.line.BaseType,
                x.line.BaseEntry,
                x.line.BaseLine,
                null));
    }
}
