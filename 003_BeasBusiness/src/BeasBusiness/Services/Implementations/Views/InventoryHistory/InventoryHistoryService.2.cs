/*
 * Serves a paged grid of open sales orders that contain a given item. BuildSalesOrdersQuery joins
 * order headers to their lines, keeps the item's open lines on open orders, and groups them into
 * one row per document. The count and page methods both apply the grid filter through
 * SalesOrdersMap to that same query, so the total matches the rows being paged.
 */
using System.Linq.Expressions;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Others.Shared;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory;

public partial class InventoryHistoryService
  : IInventoryHistoryRepository
{
  private IQueryable<SalesOrderRow> BuildSalesOrdersQuery(string itemCode)
  {
    IQueryable<Models.SalesOrder.SalesOrderDB> salesOrders = beasContext.SalesOrders.AsNoTracking();
    IQueryable<Models.SalesOrder.SalesOrderLineDB> salesOrderLines = beasContext.SalesOrderLines.AsNoTracking();

    // Grouping by the header fields collapses several lines of one item on the same order into a
    // single row with summed quantities.
    IQueryable<SalesOrderRow> rows = salesOrders
      .Join(
        salesOrderLines,
        document => document.DocEntry,
        line => line.DocEntry,
        (document, line) => new { h = document, l = line })
      .Where(x => x.l.ItemCode == itemCode && x.h.DocStatus == "O" && x.l.LineStatus == "O")
      .GroupBy(
        x => new { x.h.DocEntry, x.h.DocNum, x.h.CardCode, x.h.CardName, x.h.DocDate, x.h.DocDueDate, x.h.DocStatus },
        x => new { x.l.Quantity, x.l.OpenQuantity })
      .Select(g => new SalesOrderRow
      {
        DocEntry = g.Key.DocEntry,
        DocNum = g.Key.DocNum,
        CustomerCode = g.Key.CardCode,
        CustomerName = g.Key.CardName,
        TotalQuantity = g.Sum(x => x.Quantity),
        OpenQuantity = g.Sum(x => x.OpenQuantity ?? 0),
        DocDate = g.Key.DocDate,
        ShipDate = g.Key.DocDueDate,
        DocStatus = g.Key.DocStatus,
      });

    return rows;
  }

  private async Task<int> GetSalesOrdersTotalCount(
    string itemCode,
    GridQuery gridQuery,
    CancellationToken cancellationToken)
  {
    // Only the filter is applied here, because sorting does not change the count.
    return await this.BuildSalesOrdersQuery(itemCode)
      .BuildFilter(gridQuery.Filter, SalesOrdersMap)
      .CountAsync(cancellationToken);
  }

  private async Task<List<SalesOrderSummaryDto>> GetSalesOrdersPage(
    string itemCode,
    GridQuery gridQuery,
    CancellationToken cancellationToken)
  {
    IQueryable<SalesOrderRow> query = this.BuildSalesOrdersQuery(itemCode)
      .BuildFilter(gridQuery.Filter, SalesOrdersMap)
      .BuildSort(gridQuery.Sort, SalesOrdersMap);

    // Without a requested sort, the newest DocDate comes first.
    if (gridQuery.Sort is null || gridQuery.Sort.Count == 0)
    {
      query = query.OrderByDescending(x => x.DocDate);
    }

    // Page is 1-based; for example, Page 3 with MaxToShow 20 skips 40 rows and returns rows 41 to
    // 60.
    int skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;

    return await query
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
        DocStatus = x.DocStatus,
      })
      .ToListAsync(cancellationToken);
  }
}
