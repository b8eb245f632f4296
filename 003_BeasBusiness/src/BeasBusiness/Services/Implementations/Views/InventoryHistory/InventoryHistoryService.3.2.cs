/*
 * Builds the grid data for one item's inventory history: open purchase orders, open
 * transfer-request lines and per-warehouse stock. Each grid runs through the shared Formatters
 * filter and sort helpers, driven by that grid's column map, and each page method has a count
 * partner that applies the same filter so totals match the rows shown. The "Safe" wrappers call
 * one loader each, log any exception and return an empty list or zero, so one failing source does
 * not stop the rest of the view. Warehouse stock is loaded into memory before it is filtered,
 * sorted or paged.
 */
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Models.TransferRequest;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory
{
    public partial class InventoryHistoryService : IInventoryHistoryRepository
    {
        /// <summary>
        /// Filters first, then applies the requested sort; when no sort is given it falls back to
        /// newest DocDate first, so Skip and Take always run over a defined order.
        /// </summary>
        private async Task<List<PurchaseOrderSummaryDto>> GetPurchaseOrdersPage(
            string itemCode,
            GridQuery gridQuery,
            CancellationToken cancellationToken)
        {
            IQueryable<PurchaseOrderRow> query = BuildPurchaseOrdersQuery(itemCode);
            query = Formatters.BuildFilter(query, gridQuery.Filter, PurchaseOrdersMap);
            query = Formatters.BuildSort(query, gridQuery.Sort, PurchaseOrdersMap);

            if (gridQuery.Sort == null || gridQuery.Sort.Count == 0)
            {
                query = query.OrderByDescending(x => x.DocDate);
            }

            // Page is 1-based: Page 3 with MaxToShow 20 skips 40 rows and returns rows 41 to 60,
            // while Page 1 skips nothing.
            int skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;
            return await query
                .Skip(skip)
                .Take(gridQuery.MaxToShow)
                .Select(x => new PurchaseOrderSummaryDto
                {
                    DocEntry = x.DocEntry,
                    DocNum = x.DocNum,
                    VendorCode = x.VendorCode,
                    VendorName = x.VendorName,
                    TotalQuantity = x.TotalQuantity,
                    OpenQuantity = x.OpenQuantity,
                    DocDate = x.DocDate,
                    ShipDate = x.ShipDate,
                    DocStatus = x.DocStatus
                })
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Inner join of headers to lines on DocEntry, keeping only lines for this item where both
        /// the header and the line are open ("O"). The result has one row per matching line, so a
        /// document with two such lines gives two rows with the same DocEntry. Quantity holds the
        /// line's open quantity.
        /// </summary>
        private IQueryable<TransferRequestRow> BuildTransferRequestsQuery(string itemCode)
        {
            return beasContext.TransferRequests
                .AsNoTracking()
                .Join(
                    beasContext.TransferRequestLines.AsNoTracking(),
                    header => header.DocEntry,
                    line => line.DocEntry,
                    (header, line) => new { h = header, l = line })
                .Where(x => x.l.ItemCode == itemCode && x.h.DocStatus == "O" && x.l.LineStatus == "O")
                .Select(x => new TransferRequestRow
                {
                    DocEntry = x.h.DocEntry,
                    DocNum = x.h.DocNum,
                    DocDate = x.h.DocDate,
                    ItemCode = x.l.ItemCode,
                    FromWarehouse = x.l.FromWarehouseCode,
                    ToWarehouse = x.l.WarehouseCode,
                    Quantity = x.l.OpenQuantity
                });
        }

        /// <summary>
        /// Uses the same base query and filter as the transfer-request page but no sort, since
        /// ordering does not change a count.
        /// </summary>
        private async Task<int> GetTransferRequestsTotalCount(
            string itemCode,
            GridQuery gridQuery,
            CancellationToken cancellationToken)
        {
            IQueryable<TransferRequestRow> query = BuildTransferRequestsQuery(itemCode);
            query = Formatters.BuildFilter(query, gridQuery.Filter, TransferRequestsMap);
            return await query.CountAsync(cancellationToken);
        }

        /// <summary>
        /// Any exception, including one raised by cancellation, is logged with the item code and
        /// becomes an empty list.
        /// </summary>
        private async Task<List<ReservationSummaryDto>> GetReservationsSafe(
            string itemCode,
            CancellationToken cancellationToken)
        {
            try
            {
                return await GetReservations(itemCode, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Error loading reservations for item {ItemCode}", itemCode);
                return new List<ReservationSummaryDto>();
            }
        }

        /// <summary>
        /// A failure becomes 0m, so on-production shows zero rather than failing the caller.
        /// </summary>
        private async Task<decimal> GetOnProductionFromWorkOrdersSafe(
            string itemCode,
            CancellationToken cancellationToken)
        {
            try
            {
                return await GetOnProductionFromWorkOrders(itemCode, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Error loading on-production for item {ItemCode}", itemCode);
                return 0m;
            }
        }

        /// <summary>
        /// A failure becomes 0m, so blocked stock shows zero rather than failing the caller.
        /// </summary>
        private async Task<decimal> GetBlockedStockSafe(
            string itemCode,
            CancellationToken cancellationToken)
        {
            try
            {
                return await GetBlockedStock(itemCode, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Error loading blocked stock for item {ItemCode}", itemCode);
                return 0m;
            }
        }

        /// <summary>
        /// A failure becomes an empty history list.
        /// </summary>
        private async Task<List<ConsumptionHistoryDto>> GetConsumptionHistorySafe(
            string itemCode,
            CancellationToken cancellationToken)
        {
            try
            {
                return await GetConsumptionHistory(itemCode, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Error loading consumption history for item {ItemCode}", itemCode);
                return new List<ConsumptionHistoryDto>();
            }
        }

        private async Task<List<WarehouseStockDto>> GetWarehouseStockSafe(
            string itemCode,
            CancellationToken cancellationToken)
        {
            try
            {
                return await GetWarehouseStock(itemCode, cancellationToken);
            }
            catch (Exception ex)
            {
                // Logged at Error level, unlike the other wrappers, which log at Warning.
                logger.LogError(ex, "Error loading warehouse stock for item {ItemCode}", itemCode);
                return new List<WarehouseStockDto>();
            }
        }

        private async Task<List<WarehouseStockDto>> GetWarehouseStock(
            string itemCode,
            CancellationToken cancellationToken)
        {
            // Returns every warehouse row for the item, ordered by WarehouseCode, with no filter
            // or paging.
            return await BuildWarehouseStockQuery(itemCode)
                .OrderBy(x => x.WarehouseCode)
                .ToListAsync(cancellationToken);
        }

        private async Task<int> GetWarehouseStockTotalCount(
            string itemCode,
            GridQuery gridQuery,
            CancellationToken cancellationToken)
        {
            // Loads all of the item's warehouse rows first. AsQueryable then runs the filter in
            // memory, and Count() counts the result without another database call.
            List<WarehouseStockDto> all = await BuildWarehouseStockQuery(itemCode)
                .ToListAsync(cancellationToken);

            IQueryable<WarehouseStockDto> filtered = Formatters.BuildFilter(
                all.AsQueryable(),
                gridQuery.Filter,
                WarehouseStockGridMap);

            return filtered.Count();
        }

        private async Task<List<WarehouseStockDto>> GetWarehouseStockPage(
            string itemCode,
            GridQuery gridQuery,
            CancellationToken cancellationToken)
        {
            // Loads rows the same way as the count method, so for the same filter the page and the
            // total come from the same set of rows.
            List<WarehouseStockDto> all = await BuildWarehouseStockQuery(itemCode)
                .ToListAsync(cancellationToken);

            IQueryable<WarehouseStockDto> query = all.AsQueryable();
            query = Formatters.BuildFilter(query, gridQuery.Filter, WarehouseStockGridMap);
            query = Formatters.BuildSort(query, gridQuery.Sort, WarehouseStockGridMap);

            if (gridQuery.Sort == null || gridQuery.Sort.Count == 0)
            {
                // With no requested sort, rows default to WarehouseCode ascending, which matches
                // the unpaged loader.
                query = query.OrderBy(x => x.WarehouseCode);
            }

            // Uses the same 1-based page arithmetic as the purchase-order page, applied here to
            // the in-memory list.
            int skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;
            return query
                .Skip(skip)
                .Take(gridQuery.MaxToShow)
                .ToList();
        }
    }
}
