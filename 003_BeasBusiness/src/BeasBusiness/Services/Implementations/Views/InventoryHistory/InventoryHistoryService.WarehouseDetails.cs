/*
 * Reads the stock detail of one item in one warehouse (batches, bin locations, serial numbers and
 * reservations) and maps the rows into DTOs. The first three methods run untracked database
 * queries on the shared beasContext, filtered on item and warehouse code and sorted. Null text
 * becomes an empty string and null numbers become 0. Reservations reuse the item-wide reservation
 * lookup and filter it in memory. Every method catches any exception, logs it with both codes and
 * returns an empty list, so callers get no error.
 */
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory;

/// <summary>
/// Service implementation for inventory history views
/// </summary>
public partial class InventoryHistoryService : IInventoryHistoryRepository
{
    /// <summary>
    /// Get batch numbers with stock for a specific item and warehouse
    /// </summary>
    public async Task<List<BatchStockDto>> GetBatchNumbersAsync(
        string itemCode,
        string warehouseCode,
        CancellationToken cancellationToken = default)
    {
        // Any exception is caught, including the OperationCanceledException raised when the token
        // is cancelled, so a cancelled call also yields an empty list.
        try
        {
            // Only rows with a zero quantity are excluded, so negative quantities are still
            // listed. A Status of "L" maps to Locked, and any other value, null included, maps to
            // Available.
            var result = await this.beasContext.BatchesInWarehouse.AsNoTracking()
                .Where(b => b.ItemCode == itemCode && 
                           b.WhsCode == warehouseCode && 
                           b.Quantity != 0)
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

            return result;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "Error loading batch numbers for item {ItemCode} warehouse {WarehouseCode}", 
                itemCode, warehouseCode);
            // An empty list means either no batches or a failed query; the two cases look the same
            // to the caller.
            return new List<BatchStockDto>();
        }
    }

    /// <summary>
    /// Get bin locations with stock for a specific item and warehouse
    /// </summary>
    public async Task<List<BinLocationStockDto>> GetBinLocationsAsync(
        string itemCode,
        string warehouseCode,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The inner join on BinAbs = AbsEntry drops bin-item rows with no matching bin
            // location. The DTO's AbsEntry comes from the bin-item row, not from the bin location,
            // while sorting uses the bin location's code.
            var result = await this.beasContext.BinLocationItems.AsNoTracking()
                .Join(this.beasContext.BinLocations,
                    bi => bi.BinAbs,
                    bl => bl.AbsEntry,
                    (bi, bl) => new { bi, bl })
                .Where(x => x.bi.ItemCode == itemCode && 
                           x.bi.WhsCode == warehouseCode && 
                           x.bi.OnHandQty != 0)
                .OrderBy(x => x.bl.BinCode)
                .Select(x => new BinLocationStockDto
                {
                    AbsEntry = x.bi.AbsEntry,
                    BinCode = x.bl.BinCode ?? string.Empty,
                    OnHandQty = x.bi.OnHandQty ?? 0,
                    WarehouseCode = x.bi.WhsCode ?? string.Empty
                })
                .ToListAsync(cancellationToken);

            return result;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "Error loading bin locations for item {ItemCode} warehouse {WarehouseCode}", 
                itemCode, warehouseCode);
            // Same empty-list fallback as the batch lookup, so a failure reads as no bin stock.
            return new List<BinLocationStockDto>();
        }
    }

    /// <summary>
    /// Get serial numbers with stock for a specific item and warehouse
    /// </summary>
    public async Task<List<SerialNumberStockDto>> GetSerialNumbersAsync(
        string itemCode,
        string warehouseCode,
        CancellationToken cancellationToken = default)
    {
        // No quantity or status filter is applied, so every serial of the item in the warehouse is
        // returned. Rows are ordered by SysSerial but show IntrSerial, and a null status becomes 0
        // and is shown as Available.
        try
        {
            // OSRI status 0 is a serial number in stock; any other status is shown as unavailable.
            var result = await this.beasContext.SerialsInWarehouse.AsNoTracking()
                .Where(s => s.ItemCode == itemCode && 
                           s.WhsCode == warehouseCode)
                .OrderBy(s => s.SysSerial)
                .Select(s => new SerialNumberStockDto
                {
                    SerialNumber = s.IntrSerial ?? string.Empty,
                    Status = s.Status ?? 0,
                    StatusDescription = (s.Status ?? 0) == 0 ? "Available" : "Unavailable"
                })
                .ToListAsync(cancellationToken);

            return result;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "Error loading serial numbers for item {ItemCode} warehouse {WarehouseCode}", 
                itemCode, warehouseCode);
            // A failed query returns an empty list, which looks the same as having no serials.
            return new List<SerialNumberStockDto>();
        }
    }

    /// <summary>
    /// Get the reservations of a specific item in a warehouse
    /// </summary>
    public async Task<List<ReservationSummaryDto>> GetReservationsAsync(
        string itemCode,
        string warehouseCode,
        CancellationToken cancellationToken = default)
    {
        // All of the item's reservations are loaded first and then narrowed here, so the database
        // returns reservations from every warehouse. The match is ordinary C# string equality.
        try
        {
            // The item's reservations (see GetReservationsByItemCodeAsync) held in this warehouse.
            return (await GetReservationsByItemCodeAsync(itemCode, cancellationToken))
                .Where(r => r.WarehouseCode == warehouseCode)
                .ToList();
        }
        catch (Exception ex)
        {
            // This catch also covers exceptions that the item-wide lookup lets escape.
            this.logger.LogError(ex, "Error loading reservations for item {ItemCode} warehouse {WarehouseCode}", 
                itemCode, warehouseCode);
            return new List<ReservationSummaryDto>();
        }
    }
}
