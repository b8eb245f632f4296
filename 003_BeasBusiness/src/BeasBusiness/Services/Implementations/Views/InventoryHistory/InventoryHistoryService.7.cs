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
        try
        {
            // Only zero quantities are skipped, so negative batch stock is still listed. A status
            // of "L" means Locked, and any other value, including null, is shown as Available.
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
            // Cancellation is caught here too, so a cancelled call is logged and returns an empty
            // list. Callers cannot tell a failure from a warehouse with no batches.
            this.logger.LogError(ex, "Error loading batch numbers for item {ItemCode} warehouse {WarehouseCode}", 
                itemCode, warehouseCode);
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
            // This is an inner join, so bin item rows with no matching bin location are dropped.
            // AbsEntry comes from the bin item row, not from the bin location.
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
        try
        {
            // Unlike the batch query, rows with a null Quantity are excluded explicitly. Negative
            // quantities still pass, since only zero is filtered out.
            var result = await this.beasContext.SerialNumbersInWarehouse.AsNoTracking()
                .Where(s => s.ItemCode == itemCode && 
                           s.WhsCode == warehouseCode && 
                           s.Quantity != null && 
                           s.Quantity != 0)
                .OrderBy(s => s.SysSerial)
                .Select(s => new SerialNumberStockDto
                {
                    SerialNumber = s.SysSerial ?? string.Empty,
                    BatchNumber = !string.IsNullOrWhiteSpace(s.BatchNum) ? s.BatchNum : null,
                    Quantity = s.Quantity ?? 0,
                    WarehouseCode = s.WhsCode ?? string.Empty
                })
                .ToListAsync(cancellationToken);

            return result;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "Error loading serial numbers for item {ItemCode} warehouse {WarehouseCode}", 
                itemCode, warehouseCode);
            return new List<SerialNumberStockDto>();
        }
    }

    /// <summary>
    /// Get reserved quantities (open sales order lines) for a specific item and warehouse
    /// </summary>
    public async Task<List<ReservationSummaryDto>> GetReservationsAsync(
        string itemCode,
        string warehouseCode,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Only lines with open quantity above zero and a status other than "C" count as
            // reserved. The join matches on both DocEntry and ObjType, and lines of the same order
            // are summed under its DocNum. DocNum becomes text before sorting, so "100" sorts
            // before "99".
            var result = await this.beasContext.OrderLines.AsNoTracking()
                .Where(ol => ol.ItemCode == itemCode && 
                            ol.WhsCode == warehouseCode && 
                            ol.OpenQty != null && 
                            ol.OpenQty > 0 &&
                            ol.LineStatus != "C")
                .Join(this.beasContext.Orders,
                    ol => new { ol.DocEntry, ol.ObjType },
                    o => new { o.DocEntry, o.ObjType },
                    (ol, o) => new { ol, o })
                .GroupBy(x => x.o.DocNum)
                .Select(g => new ReservationSummaryDto
                {
                    DocNum = g.Key.ToString(),
                    ReservedQuantity = g.Sum(x => x.ol.OpenQty ?? 0)
                })
                .OrderBy(r => r.DocNum)
                .ToListAsync(cancellationToken);

            return result;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "Error loading reservations for item {ItemCode} warehouse {WarehouseCode}", 
                itemCode, warehouseCode);
            return new List<ReservationSummaryDto>();
        }
    }
}
