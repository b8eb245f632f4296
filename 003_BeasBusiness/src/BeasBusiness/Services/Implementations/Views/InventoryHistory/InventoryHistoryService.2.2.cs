/*
 * Builds a read-only query of open purchase orders that contain a given item, one row per order,
 * and counts those rows after the grid's filter is applied. The count starts from the same query
 * as the row builder.
 */
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.PurchaseQuotation;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.SalesQuotation;
using BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Others.Shared;
using System.Linq.Expressions;
using BeasBusiness.Data;
using System.Linq;
using BeasBusiness.Models.Views.InventoryHistory;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory
{
    public partial class InventoryHistoryService : IInventoryHistoryRepository
    {
        /// <summary>
        /// Open headers join their open lines for the item on DocEntry, and then group by header.
        /// Two matching lines with quantities 5 and 3 (open 2 and 3) give one row with
        /// TotalQuantity 8 and OpenQuantity 5, and null quantities add zero.
        /// </summary>
        private IQueryable<PurchaseOrderRow> BuildPurchaseOrdersQuery(string itemCode)
        {
            // No-tracking reads keep these query-only entities out of EF Core's change tracker.
            return beasContext.PurchaseOrders.AsNoTracking()
                .Join(beasContext.PurchaseOrderLines.AsNoTracking(),
                      h => h.DocEntry,
                      l => l.DocEntry,
                      (h, l) => new { h, l })
                .Where(x => x.l.ItemCode == itemCode
                      && x.h.DocStatus == "O"
                      && x.l.LineStatus == "O")
                .GroupBy(x => new { x.h.DocEntry, x.h.DocNum, x.h.CardCode, x.h.CardName, x.h.DocDate, x.h.DocDueDate, x.h.DocStatus },
                         x => new { x.l.Quantity, x.l.OpenQuantity })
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

        private async Task<int> GetPurchaseOrdersTotalCount(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken)
        {
            // The filter goes through PurchaseOrdersMap, and the count runs in the database.
            return await BuildPurchaseOrdersQuery(itemCode).BuildFilter(gridQuery.Filter, PurchaseOrdersMap).CountAsync(cancellationToken);
        }
    }
}
