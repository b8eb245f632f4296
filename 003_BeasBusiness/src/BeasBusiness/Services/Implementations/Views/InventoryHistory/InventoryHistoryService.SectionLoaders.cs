/*
 * Loads the sections of an item's inventory history view: paged open purchase orders and transfer
 * requests, warehouse stock, and reservations, on-production quantity, blocked stock and
 * consumption history. Each grid page follows one path: build the item's base query, apply the
 * grid filter through a column map, apply the grid sort, fall back to a default order when no sort
 * is given, then skip (Page - 1) * MaxToShow rows and take MaxToShow. Purchase order and transfer
 * request pages are filtered and paged in the database, while warehouse stock is loaded into
 * memory first. The Safe wrappers catch any exception, including cancellation, log it and return
 * an empty list or zero instead.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using BeasBusiness.Data;
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Models.TransferRequest;
using BeasBusiness.Others.Shared;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory;

public partial class InventoryHistoryService : IInventoryHistoryRepository
{
    private async Task<List<PurchaseOrderSummaryDto>> GetPurchaseOrdersPage(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken)
    {
        var query = BuildPurchaseOrdersQuery(itemCode);
        var filteredQuery = BuildFilter(query, gridQuery.Filter, PurchaseOrdersMap);
        var orderedQuery = BuildSort(filteredQuery, gridQuery.Sort, PurchaseOrdersMap);

        // The DocDate-descending order is added only when the grid sends no sort; any sort the
        // grid does send is left as BuildSort applied it.
        var defaultSortedQuery = (gridQuery.Sort is null || gridQuery.Sort.Count == 0)
            ? orderedQuery.OrderByDescending(x => x.DocDate)
            : orderedQuery;

        // Page is 1-based: Page 3 with MaxToShow 20 gives skip 40, so rows 41 to 60 are returned,
        // and Page 1 gives skip 0.
        var skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;

        return await defaultSortedQuery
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

    private IQueryable<TransferRequestRow> BuildTransferRequestsQuery(string itemCode)
    {
        // Header and line are joined on DocEntry, so one row comes out per open line for the item:
        // a document with two open lines for the item yields two rows. Both the header and the
        // line must have status "O", and Quantity is the line's open quantity rather than its
        // ordered quantity.
        return beasContext.TransferRequests.AsNoTracking()
            .Join(
                beasContext.TransferRequestLines.AsNoTracking(),
                h => h.DocEntry,
                l => l.DocEntry,
                (h, l) => new { h, l })
            .Where(joined => joined.l.ItemCode == itemCode
                     && joined.h.DocStatus == "O"
                     && joined.l.LineStatus == "O")
            .Select(joined => new TransferRequestRow
            {
                DocEntry = joined.h.DocEntry,
                DocNum = joined.h.DocNum,
                DocDate = joined.h.DocDate,
                ItemCode = joined.l.ItemCode,
                FromWarehouse = joined.l.FromWarehouseCode,
                ToWarehouse = joined.l.WarehouseCode,
                Quantity = joined.l.OpenQuantity
            });
    }

    private async Task<int> GetTransferRequestsTotalCount(
        string itemCode,
        GridQuery gridQuery,
        CancellationToken cancellationToken)
    {
        // Uses the same base query and filter as GetTransferRequestsPage but no sort or paging, so
        // the total matches the rows the pages can show.
        return await BuildFilter(BuildTransferRequestsQuery(itemCode), gridQuery.Filter, TransferRequestsMap)
            .CountAsync(cancellationToken);
    }

    private async Task<List<TransferRequestSummaryDto>> GetTransferRequestsPage(
        string itemCode,
        GridQuery gridQuery,
        CancellationToken cancellationToken)
    {
        var query = BuildTransferRequestsQuery(itemCode);
        var filteredQuery = BuildFilter(query, gridQuery.Filter, TransferRequestsMap);
        var orderedQuery = BuildSort(filteredQuery, gridQuery.Sort, TransferRequestsMap);
        var defaultSortedQuery = (gridQuery.Sort is null || gridQuery.Sort.Count == 0)
            ? orderedQuery.OrderByDescending(x => x.DocDate)
            : orderedQuery;

        var skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;

        // A null open quantity is returned as 0 in the DTO, so the grid never receives a null
        // quantity.
        return await defaultSortedQuery
            .Skip(skip)
            .Take(gridQuery.MaxToShow)
            .Select(x => new TransferRequestSummaryDto
            {
                DocEntry = x.DocEntry,
                DocNum = x.DocNum,
                DocDate = x.DocDate,
                ItemCode = x.ItemCode,
                FromWarehouse = x.FromWarehouse,
                ToWarehouse = x.ToWarehouse,
                Quantity = x.Quantity ?? 0
            })
            .ToListAsync(cancellationToken);
    }

    private async Task<List<ReservationSummaryDto>> GetReservationsSafe(string itemCode, CancellationToken cancellationToken)
    {
        try
        {
            return await GetReservations(itemCode, cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Error loading reservations for item {ItemCode}", itemCode);
            // An empty list here looks the same to the caller as an item with no reservations.
            return [];
        }
    }

    private async Task<List<ReservationSummaryDto>> GetReservations(string itemCode, CancellationToken cancellationToken)
    {
        // Takes only the item code, unlike LoadWarehouseReservations, which also narrows by
        // warehouse.
        return await GetReservationsByItemCodeAsync(itemCode, cancellationToken);
    }

    private async Task<decimal> GetOnProductionFromWorkOrdersSafe(string itemCode, CancellationToken cancellationToken)
    {
        try
        {
            return await GetOnProductionFromWorkOrders(itemCode, cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Error loading on-production for item {ItemCode}", itemCode);
            // A failure gives 0, which the caller cannot tell apart from a real zero on-production
            // quantity.
            return 0m;
        }
    }

    private async Task<decimal> GetOnProductionFromWorkOrders(string itemCode, CancellationToken cancellationToken)
    {
        return await ComputeProducedQtyAsync(itemCode, cancellationToken);
    }

    private async Task<decimal> GetBlockedStockSafe(string itemCode, CancellationToken cancellationToken)
    {
        try
        {
            return await GetBlockedStock(itemCode, cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Error loading blocked stock for item {ItemCode}", itemCode);
            // As with on-production, a failure answers 0 rather than an error.
            return 0m;
        }
    }

    private async Task<decimal> GetBlockedStock(string itemCode, CancellationToken cancellationToken)
    {
        return await GetLockedWarehouseOnHandAsync(itemCode, cancellationToken);
    }

    private async Task<List<ConsumptionHistoryDto>> GetConsumptionHistorySafe(string itemCode, CancellationToken cancellationToken)
    {
        try
        {
            return await GetConsumptionHistory(itemCode, cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Error loading consumption history for item {ItemCode}", itemCode);
            // A failure gives an empty history, as with reservations.
            return [];
        }
    }

    private async Task<List<ConsumptionHistoryDto>> GetConsumptionHistory(string itemCode, CancellationToken cancellationToken)
    {
        return await GetItemConsumptionHistoryAsync(itemCode, cancellationToken);
    }

    private async Task<List<WarehouseStockDto>> GetWarehouseStockSafe(string itemCode, CancellationToken cancellationToken)
    {
        try
        {
            return await GetWarehouseStock(itemCode, cancellationToken);
        }
        catch (Exception ex)
        {
            // Logged at Error level, while the other Safe wrappers log at Warning.
            logger.LogError(ex, "Error loading warehouse stock for item {ItemCode}", itemCode);
            return [];
        }
    }

    private async Task<List<WarehouseStockDto>> GetWarehouseStock(string itemCode, CancellationToken cancellationToken)
    {
        // Returns every row for the item ordered by warehouse code, with no grid filter or paging.
        return await BuildWarehouseStockQuery(itemCode)
            .OrderBy(x => x.WarehouseCode)
            .ToListAsync(cancellationToken);
    }

    private async Task<int> GetWarehouseStockTotalCount(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken)
    {
        var query = BuildWarehouseStockQuery(itemCode);
        // All rows are loaded first and the filter is applied in memory through AsQueryable, so
        // this count agrees with GetWarehouseStockPage, which filters the same way.
        return BuildFilter((await query.ToListAsync(cancellationToken))
            .AsQueryable(), gridQuery.Filter, WarehouseStockGridMap)
            .Count();
    }

    private async Task<List<WarehouseStockDto>> GetWarehouseStockPage(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken)
    {
        var query = BuildWarehouseStockQuery(itemCode);
        // From here on, filtering, sorting and paging run in memory on the loaded list, not in the
        // database.
        var list = await query.ToListAsync(cancellationToken);
        var filtered = BuildFilter(list.AsQueryable(), gridQuery.Filter, WarehouseStockGridMap);
        var sorted = BuildSort(filtered, gridQuery.Sort, WarehouseStockGridMap);

        // Without a grid sort, rows fall back to ascending warehouse code, so pages keep a stable
        // order between requests.
        var fallbackSorted = (gridQuery.Sort is null || gridQuery.Sort.Count == 0)
            ? sorted.OrderBy(x => x.WarehouseCode)
            : sorted;

        var skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;
        return fallbackSorted
            .Skip(skip)
            .Take(gridQuery.MaxToShow)
            .ToList();
    }
    /// <summary>
    /// The per-warehouse drill-downs log a failure and answer an empty list (see the Get*Async methods).
    /// </summary>
    public async Task<List<BinLocationStockDto>> LoadBinLocations(string itemCode, string warehouseCode, CancellationToken cancellationToken)
    {
        // Has no try/catch of its own and passes the result of GetBinLocationsAsync straight
        // through.
        return await GetBinLocationsAsync(itemCode, warehouseCode, cancellationToken);
    }

    public async Task<List<BatchStockDto>> LoadBatchNumbers(string itemCode, string warehouseCode, CancellationToken cancellationToken)
    {
        // Passes the item and warehouse codes to GetBatchNumbersAsync and returns its list as is.
        return await GetBatchNumbersAsync(itemCode, warehouseCode, cancellationToken);
    }

    public async Task<List<SerialNumberStockDto>> LoadSerialNumbers(string itemCode, string warehouseCode, CancellationToken cancellationToken)
    {
        // Passes the item and warehouse codes to GetSerialNumbersAsync and returns its list as is.
        return await GetSerialNumbersAsync(itemCode, warehouseCode, cancellationToken);
    }

    public async Task<List<ReservationSummaryDto>> LoadWarehouseReservations(string itemCode, string warehouseCode, CancellationToken cancellationToken)
    {
        // Uses GetReservationsAsync with the warehouse code, not the item-only lookup behind
        // GetReservationsSafe.
        return await GetReservationsAsync(itemCode, warehouseCode, cancellationToken);
    }
}
