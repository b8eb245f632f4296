/*
 * Builds a query of open purchase orders containing a given item, one row per order with its line
 * quantities summed, and counts the rows that pass a grid filter. The count runs the item query
 * through BuildFilter with PurchaseOrdersMap first, so the total reflects the filtered rows.
 */
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using static BeasBusiness.Others.Utils.Formatters;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory;

public partial class InventoryHistoryService : IInventoryHistoryRepository
{
    /// <summary>
    /// Keeps only pairs where both the header and the matching line have status "O"; several open
    /// lines on one order collapse into one row.
    /// </summary>
    private IQueryable<PurchaseOrderRow> BuildPurchaseOrdersQuery(string itemCode)
    {
        // A null Quantity or OpenQuantity counts as zero, so lines of 5 and null give
        // TotalQuantity 5.
        return beasContext.PurchaseOrders.AsNoTracking()
            .Join(
                beasContext.PurchaseOrderLines.AsNoTracking(),
                h => h.DocEntry,
                l => l.DocEntry,
                (h, l) => new { h, l })
            .Where(x =>
                x.l.ItemCode == itemCode &&
                x.h.DocStatus == "O" &&
                x.l.LineStatus == "O")
            .GroupBy(
                x => new
                {
                    x.h.DocEntry,
                    x.h.DocNum,
                    x.h.CardCode,
                    x.h.CardName,
                    x.h.DocDate,
                    x.h.DocDueDate,
                    x.h.DocStatus
                },
                x => new
                {
                    x.l.Quantity,
                    x.l.OpenQuantity
                })
            .Select(g => new PurchaseOrderRow
            {
                DocEntry = g.Key.DocEntry,
                DocNum = g.Key.DocNum,
                VendorCode = g.Key.CardCode,
                VendorName = g.Key.CardName,
                TotalQuantity = g.Sum(x => x.Quantity ?? 0),
                OpenQuantity = g.Sum(x => x.OpenQuantity ?? 0),
                DocDate = g.Key.DocDate,
                ShipDate = g.Key.DocDueDate,
                DocStatus = g.Key.DocStatus
            });
    }

    private async Task<int> GetPurchaseOrdersTotalCount(
        string itemCode,
        GridQuery gridQuery,
        CancellationToken cancellationToken)
    {
        // Only gridQuery.Filter is passed in, so the count spans all matching rows rather than one
        // page.
        IQueryable<PurchaseOrderRow> query = BuildFilter(
            BuildPurchaseOrdersQuery(itemCode),
            gridQuery.Filter,
            PurchaseOrdersMap);

        return await query.CountAsync(cancellationToken);
    }
}
