/*
 * Finds the open sales orders that contain a given item, one row per order, then counts them or
 * returns one page of them for a grid. BuildSalesOrdersQuery is the shared base: it joins order
 * headers to their lines on DocEntry and sums the matching lines per order.
 * GetSalesOrdersTotalCount and GetSalesOrdersPage both start from that base and apply the same
 * BuildFilter with SalesOrdersMap, so the total and the page agree. Only the page query then
 * sorts, skips and takes, and maps rows to SalesOrderSummaryDto.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Others;
using BeasBusiness.Others.Shared;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory
{
    public partial class InventoryHistoryService : IInventoryHistoryRepository
    {
        private IQueryable<SalesOrderRow> BuildSalesOrdersQuery(string itemCode)
        {
            // AsNoTracking keeps the read-only results out of the context's change tracker.
            var headers = beasContext.SalesOrders.AsNoTracking();
            var lines = beasContext.SalesOrderLines.AsNoTracking();

            // Only lines for itemCode count, and both header and line must have status "O".
            // Grouping on the header fields folds several matching lines into one row. For
            // example, lines with Quantity 5 and 3 and OpenQuantity 2 and null give TotalQuantity
            // 8 and OpenQuantity 2. A null DocNum becomes 0.
            return headers
                .Join(
                    lines,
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
                .Select(g => new SalesOrderRow
                {
                    DocEntry = g.Key.DocEntry,
                    DocNum = g.Key.DocNum ?? 0,
                    CustomerCode = g.Key.CardCode,
                    CustomerName = g.Key.CardName,

                    TotalQuantity = g.Sum(x => x.Quantity),
                    OpenQuantity = g.Sum(x => x.OpenQuantity ?? 0),

                    DocDate = g.Key.DocDate,
                    ShipDate = g.Key.DocDueDate,
                    DocStatus = g.Key.DocStatus
                });
        }

        private async Task<int> GetSalesOrdersTotalCount(
            string itemCode,
            GridQuery gridQuery,
            CancellationToken cancellationToken)
        {
            var base_ = BuildSalesOrdersQuery(itemCode);

            // This is the same filter as in GetSalesOrdersPage, so the count matches the rows that
            // can be paged.
            var query = BuildFilter(base_, gridQuery.Filter, SalesOrdersMap);

            return await query.CountAsync(cancellationToken);
        }

        private async Task<List<SalesOrderSummaryDto>> GetSalesOrdersPage(
            string itemCode,
            GridQuery gridQuery,
            CancellationToken cancellationToken)
        {
            var base_ = BuildSalesOrdersQuery(itemCode);

            var filtered = BuildFilter(base_, gridQuery.Filter, SalesOrdersMap);
            var sorted = BuildSort(filtered, gridQuery.Sort, SalesOrdersMap);

            // Newest DocDate first applies only when the grid sends no sort, so Skip and Take
            // still have an order.
            if (gridQuery.Sort == null || gridQuery.Sort.Count == 0)
                sorted = sorted.OrderByDescending(x => x.DocDate);

            // Page is 1-based: Page 3 with MaxToShow 20 skips 40 rows and returns rows 41 to 60.
            var skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;

            return await sorted
                .Skip(skip)
                .Take(gridQuery.MaxToShow)
                .Select(x => new SalesOrderSummaryDto
                {
                    DocEntry = x.DocEntry,
                    DocNum = x.DocNum,
                    CustomerCode = x.CustomerCode,
                    CustomerName = x.CustomerName,
                    TotalQuantity = x.TotalQuantity,
                    OpenQuantity = x.OpenQuantity,
                    DocDate = x.DocDate,
                    ShipDate = x.ShipDate,
                    DocStatus = x.DocStatus
                })
                .ToListAsync(cancellationToken);
        }
    }
}
