/*
 * Builds the purchase document tree for one work order position. Its purchase orders come first,
 * then the goods receipts copied from them, then returns and invoices copied from either the
 * orders or the receipts. Rows are linked in memory by base type, base entry and base line, and
 * each order's receipts carry their own follow-ups beneath them. All quantities in an order's
 * branch are scaled by one factor chosen per order.
 */
#nullable disable
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    public async Task<List<WorkOrderPositionPurchaseDocumentDto>> GetPurchasesAsync(
        int docEntry,
        int lineNumber,
        CancellationToken ct = default)
    {
        var orders = await BuildPositionPurchaseOrdersQuery(docEntry, lineNumber).ToListAsync(ct);
        // Returning early when there are no orders skips the routing, receipt and follow-up
        // queries.
        if (orders.Count == 0)
        {
            return new List<WorkOrderPositionPurchaseDocumentDto>();
        }

        // A position operation with no routing row gives a null confirm factor through
        // GetValueOrDefault, so PurchaseFactor falls back to 1.
        var confirmFactorByOperation = await beasContext.WorkOrderRoutings
            .AsNoTracking()
            .Where(r => r.DocEntry == docEntry && r.LineNumber == lineNumber)
            .ToDictionaryAsync(r => r.PosId, r => r.ConfirmFactor, ct);

        var orderEntries = orders
            .Select(o => o.DocEntry)
            .Distinct()
            .ToList();

        var receipts = await BuildPurchaseReceiptsQuery(orderEntries).ToListAsync(ct);
        var receiptEntries = receipts
            .Select(r => r.DocEntry)
            .Distinct()
            .ToList();

        // Follow-ups of orders and of receipts share one list, and CopiedFrom tells them apart by
        // BaseType.
        var followUps = new List<PurchaseLineRow>();
        followUps.AddRange(
            await BuildPurchaseReturnsQuery(PurchaseOrderObjectType, orderEntries).ToListAsync(ct));
        followUps.AddRange(
            await BuildPurchaseInvoicesQuery(PurchaseOrderObjectType, orderEntries).ToListAsync(ct));

        // Receipt-based follow-ups are only queried when at least one receipt exists.
        if (receiptEntries.Count > 0)
        {
            followUps.AddRange(
                await BuildPurchaseReturnsQuery(GoodsReceiptPOObjectType, receiptEntries).ToListAsync(ct));
            followUps.AddRange(
                await BuildPurchaseInvoicesQuery(GoodsReceiptPOObjectType, receiptEntries).ToListAsync(ct));
        }

        return orders.Select(order =>
        {
            // Material orders are never scaled; other orders use units per quantity, else the
            // operation's confirm factor, else 1.
            var factor = order.ForMaterial
                ? 1
                : PurchaseFactor(
                    order.UnitsPerQuantity,
                    confirmFactorByOperation.GetValueOrDefault(order.PosId));
            var copiedReceipts = CopiedFrom(receipts, PurchaseOrderObjectType, order);
            var receivedSm = copiedReceipts.Sum(r => r.Quantity ?? 0);
            // Only returns made against this order's receipts add back to the open quantity, while
            // returns copied straight from the order do not. Example: ordered 10, received 6,
            // returned 2 from a receipt, factor 1.5 gives (10 - 6 + 2) * 1.5 = 9.
            var returnedSm = copiedReceipts.Sum(r =>
                CopiedFrom(followUps, GoodsReceiptPOObjectType, r)
                    .Where(f => f.Kind == PurchaseReturnKind)
                    .Sum(f => f.Quantity ?? 0));
            var dto = ToPurchaseDocument(order, factor);
            dto.OpenQuantity = ((order.Quantity ?? 0) - receivedSm + returnedSm) * factor;
            dto.Documents =
            [
                .. copiedReceipts.Select(receipt =>
                {
                    // Receipts and follow-ups take the order's PosId and ForMaterial through a
                    // with-copy, so the whole branch reports the order's operation.
                    var receiptDto = ToPurchaseDocument(receipt with
                    {
                        PosId = order.PosId,
                        ForMaterial = order.ForMaterial
                    }, factor);
                    receiptDto.Documents = CopiedFrom(followUps, GoodsReceiptPOObjectType, receipt)
                        .Select(f => ToPurchaseDocument(f with
                        {
                            PosId = order.PosId,
                            ForMaterial = order.ForMaterial
                        }, factor))
                        .ToList();
                    return receiptDto;
                }),
                .. CopiedFrom(followUps, PurchaseOrderObjectType, order)
                    .Select(f => ToPurchaseDocument(f with
                    {
                        PosId = order.PosId,
                        ForMaterial = order.ForMaterial
                    }, factor))
            ];
            return dto;
        }).ToList();
    }

    /// <summary>
    /// A zero or null value counts as unset. For example, units 0 and confirm 2.5 give 2.5, and
    /// both null give 1.
    /// </summary>
    private static decimal PurchaseFactor(decimal? unitsPerQuantity, decimal? confirmFactor)
        => unitsPerQuantity.GetValueOrDefault() != 0 ? unitsPerQuantity.Value :
            confirmFactor.GetValueOrDefault() != 0 ? confirmFactor.Value :
            1;

    /// <summary>
    /// Sorting by document date and then entry gives children a stable order when dates tie.
    /// </summary>
    private static List<PurchaseLineRow> CopiedFrom(
        List<PurchaseLineRow> rows,
        int baseType,
        PurchaseLineRow source) => rows
            .Where(r => r.BaseType == baseType &&
                        r.BaseEntry == source.DocEntry &&
                        r.BaseLine == source.LineNum)
            .OrderBy(r => r.DocDate)
            .ThenBy(r => r.DocEntry)
            .ToList();

    /// <summary>
    /// A null row quantity stays null after scaling, and card code and name are trimmed of padding.
    /// </summary>
    private static WorkOrderPositionPurchaseDocumentDto ToPurchaseDocument(
        PurchaseLineRow row,
        decimal factor) => new()
        {
            Kind = row.Kind,
            PosId = row.PosId,
            ForMaterial = row.ForMaterial,
            DocEntry = row.DocEntry,
            DocNum = row.DocNum,
            LineNum = row.LineNum,
            VisOrder = row.VisOrder,
            CardCode = row.CardCode?.Trim(),
            CardName = row.CardName?.Trim(),
            DocDate = row.DocDate,
            Quantity = row.Quantity * factor,
            Closed = row.LineStatus == ClosedLineStatus
        };
}
