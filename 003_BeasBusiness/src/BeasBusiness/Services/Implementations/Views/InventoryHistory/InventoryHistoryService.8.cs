/*
 * Loads stock detail for one item in one warehouse: batches, bin locations, serial numbers and
 * document reservations. Each method runs a single no-tracking query against the shared
 * beasContext, filters on the same item and warehouse codes, sorts the rows for a stable order and
 * maps them into DTOs with null columns given defaults. Any exception is logged through the shared
 * logger and turned into an empty list, so an empty result can mean either no rows or a failed
 * query. The methods do not depend on each other and can be called in any order.
 */
using LinqKit;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.Catalogs;
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Models.Pagination;
using BeasBusiness.Models.SalesOrders;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory;

public partial class InventoryHistoryService : IInventoryHistoryRepository
{
    public async Task<List<BatchStockDto>> GetBatchNumbersAsync(string itemCode, string warehouseCode,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Batches with zero quantity are left out. A status of "L" maps to "Locked"; any other
            // value, including null, maps to "Available".
            return await beasContext.BatchesInWarehouse.AsNoTracking()
                .Where(b => b.ItemCode == itemCode && b.WhsCode == warehouseCode && b.Quantity != 0)
                .OrderBy(b => b.BatchNum)
                .Select(b => new BatchStockDto
                {
                    BatchNumber = b.BatchNum ?? string.Empty,
                    Quantity = b.Quantity ?? 0,
                    ExpirationDate = b.ExpDate,
                    ManufacturingDate = b.PrdDate,
                    Status = b.Status == "L" ? "Locked" : "Available"
                })
                .ToListAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error loading batch numbers for item {ItemCode} warehouse {WarehouseCode}", itemCode,
                warehouseCode);
            return [];
        }
    }

    public async Task<List<BinLocationStockDto>> GetBinLocationsAsync(string itemCode, string warehouseCode,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // This is an inner join from bin-item rows to bins on BinAbs = AbsEntry, so a row with
            // no matching bin is dropped. Rows are sorted by the bin's code, but the returned
            // AbsEntry comes from the bin-item row.
            return await beasContext.BinLocationItems.AsNoTracking()
                .Join(beasContext.BinLocations,
                    bq => bq.BinAbs,
                    b => b.AbsEntry,
                    (bq, b) => new { bq, b })
                .Where(x => x.bq.ItemCode == itemCode && x.bq.WhsCode == warehouseCode && x.bq.OnHandQty != 0)
                .OrderBy(x => x.b.BinCode)
                .Select(x => new BinLocationStockDto
                {
                    AbsEntry = x.bq.AbsEntry,
                    BinCode = x.b.BinCode ?? string.Empty,
                    OnHandQty = x.bq.OnHandQty ?? 0,
                    WarehouseCode = x.bq.WhsCode ?? string.Empty
                })
                .ToListAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error loading bin locations for item {ItemCode} warehouse {WarehouseCode}", itemCode,
                warehouseCode);
            return [];
        }
    }

    public async Task<List<SerialNumberStockDto>> GetSerialNumbersAsync(string itemCode, string warehouseCode,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Unlike batches and bins, there is no quantity filter here, so every serial row for
            // the item and warehouse is returned. Status uses the same "L" to "Locked" mapping as
            // batches.
            return await beasContext.SerialNumbersInWarehouse.AsNoTracking()
                .Where(s => s.ItemCode == itemCode && s.WhsCode == warehouseCode)
                .OrderBy(s => s.SysSerial)
                .Select(s => new SerialNumberStockDto
                {
                    Status = s.Status == "L" ? "Locked" : "Available",
                    SystemNumber = s.SysSerial ?? 0
                })
                .ToListAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error loading serial numbers for item {ItemCode} warehouse {WarehouseCode}", itemCode,
                warehouseCode);
            return [];
        }
    }

    public async Task<List<ReservationSummaryDto>> GetReservationsAsync(string itemCode, string warehouseCode,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Only rows whose BaseType is in _currentOrderStatuses are kept. The sort by bin, then
            // document type, entry and line groups each bin's reservations together in
            // document-line order.
            return await beasContext.BinLocationDetails.AsNoTracking().Where(bd => bd.ItemCode == itemCode && 
                                                                                   bd.WhsCode == warehouseCode && 
                                                                                   _currentOrderStatuses.Contains(bd.BaseType!.Value))
                .OrderBy(bd => bd.BinAbs)
                .ThenBy(bd => bd.BaseType)
                .ThenBy(bd => bd.BaseEntry)
                .ThenBy(bd => bd.BaseLine)
                .Select(bd => new ReservationSummaryDto
                {
                    AbsEntry = bd.BinAbs!.Value,
                    BaseType = bd.BaseType!.Value,
                    BaseEntry = bd.BaseEntry!.Value,
                    BaseLine = bd.BaseLine!.Value,
                    Quantity = bd.BinActTotal ?? 0
                })
                .ToListAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            // The error is logged and the method returns an empty list, so the caller gets no
            // reservations rather than an exception.
            logger.LogError(ex, "Error loading reservations for item {ItemCode} warehouse {WarehouseCode}", itemCode,
                warehouseCode);
            return [];
        }
    }
}
