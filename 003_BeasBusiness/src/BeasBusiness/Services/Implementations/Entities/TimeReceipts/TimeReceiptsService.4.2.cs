/*
 * Provides two read-only lookups for one work order operation, keyed by docEntry, lineNumber and
 * lineNumber2 (the routing PosId). GetDefaults reads the routing row and the order header without
 * tracking and maps the operator, warehouse and release flags into a DTO. GetShortagesAsync scales
 * per-unit material needs by the requested quantity and the routing's ConfirmFactor. It then
 * groups them by trimmed item and warehouse and subtracts the summed on-hand stock. Both methods
 * reject non-positive keys with a 400 operation exception before querying.
 */
using System.Linq.Expressions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts;

public partial class TimeReceiptsService : ITimeReceiptsRepository
{
    /// <summary>
    /// Looks up the work order operator and warehouse defaults for one operation, so the time receipt relation
    /// step can preload the operator name and keep a valid warehouse for operationless component rows. Release
    /// state is reflected back as document and line statuses.
    /// </summary>
    public async Task<TimeReceiptDefaultsDto> GetDefaults(int docEntry, int lineNumber, int lineNumber2, CancellationToken ct)
    {
        // All three keys must be positive; zero or negative values throw here, so no query runs.
        if (docEntry <= 0 || lineNumber <= 0 || lineNumber2 <= 0)
        {
            throw new RenrizaOperationException(
                "A time receipt defaults lookup needs its work order operation (docEntry, lineNumber, lineNumber2).", 400);
        }

        // If the routing or order is missing, the null-conditional reads below give a null
        // employee and warehouse, EmployeeInvalid true, DocStatus "planned" and LineStatus null.
        var routing = await beasContext.WorkOrderRoutings.AsNoTracking()
            .Where(r => r.DocEntry == docEntry && r.LineNumber == lineNumber && r.PosId == lineNumber2)
            .FirstOrDefaultAsync(ct);

        var order = await beasContext.WorkOrders.AsNoTracking()
            .Where(o => o.DocEntry == docEntry)
            .FirstOrDefaultAsync(ct);

        // DocStatus trims the order Status and compares it to "R" ignoring case, while LineStatus
        // matches only the exact string "R", so " R" or "r" yields null.
        return new TimeReceiptDefaultsDto
        {
            Employee = routing?.Employee,
            OperatorName = await ResolveEmployeeName(routing?.Employee, ct),
            EmployeeInvalid = string.IsNullOrWhiteSpace(routing?.Employee),
            WarehouseCode = routing?.ToWarehouse,
            DocStatus = string.Equals(order?.Status?.Trim(), "R", StringComparison.OrdinalIgnoreCase) ? "released" : "planned",
            LineStatus = routing is { LineStatus: "R" } ? "released" : null
        };
    }

    /// <summary>
    /// Ad-hoc shortage check for one work order operation. Shortage is the order's requirement for all open
    /// material rows of the requested operation (or of no operation) minus the on-hand stock per item and
    /// warehouse. Closed rows are excluded.
    /// </summary>
    public async Task<IReadOnlyList<TimeReceiptShortageDto>> GetShortagesAsync(
        int docEntry, int lineNumber, int lineNumber2, decimal quantity, CancellationToken ct = default)
    {
        if (docEntry <= 0 || lineNumber <= 0 || lineNumber2 <= 0)
        {
            throw new RenrizaOperationException(
                "A shortage check needs its work order operation (docEntry, lineNumber, lineNumber2).", 400);
        }

        // A non-positive quantity needs no material, so the method returns empty without touching
        // the database.
        if (quantity <= 0)
        {
            return [];
        }

        // Keeps open rows with an item code and positive StockQuantity whose OperationId is null,
        // 0 or the requested operation; StockQuantity serves as the per-unit need.
        var requirements = await beasContext.WorkOrderMaterials.AsNoTracking()
            .Where(m => m.DocEntry == docEntry && m.LineNumber == lineNumber
                        && m.Closed == false
                        && (m.OperationId == null || m.OperationId == 0 || m.OperationId == lineNumber2)
                        && m.ItemCode != null && m.StockQuantity > 0)
            .Select(m => new
            {
                m.ItemCode,
                m.ItemName,
                m.WarehouseCode,
                m.WarehouseUnit,
                PerUnit = m.StockQuantity!.Value
            })
            .ToListAsync(ct);

        if (requirements.Count == 0)
        {
            return [];
        }

        // The routing's ConfirmFactor acts as the base quantity; a missing routing row gives null.
        var baseQuantity = await beasContext.WorkOrderRoutings.AsNoTracking()
                               .Where(r => r.DocEntry == docEntry && r.LineNumber == lineNumber && r.PosId == lineNumber2)
                               .Select(r => r.ConfirmFactor)
                               .FirstOrDefaultAsync(ct);

        // Example: quantity 10 with ConfirmFactor 5 gives required 2; a null or non-positive
        // factor uses the quantity unchanged.
        var required = baseQuantity is > 0 ? quantity / baseQuantity.Value : quantity;
        // Rows without a warehouse are dropped, and rows sharing trimmed item and warehouse merge,
        // with name and unit from the first row. Example: per-unit 3 and 1 with required 2 give
        // Requirement 8.
        var lines = requirements
            .Where(l => !string.IsNullOrWhiteSpace(l.WarehouseCode))
            .GroupBy(l => (ItemCode: l.ItemCode!.Trim(), Warehouse: l.WarehouseCode!.Trim()))
            .Select(g => new
            {
                g.Key.ItemCode,
                ItemName = g.First().ItemName,
                Warehouse = g.Key.Warehouse,
                WarehouseUnit = g.First().WarehouseUnit,
                Requirement = g.Sum(l => l.PerUnit * required)
            })
            .ToList();

        if (lines.Count == 0)
        {
            return [];
        }

        // Codes are passed untrimmed as stored for the database filter; trimmed matching happens
        // in memory below.
        var itemCodes = requirements.Select(l => l.ItemCode!).Distinct().ToList();
        var onHand = await beasContext.ItemWarehouses.AsNoTracking()
                         .Where(w => itemCodes.Contains(w.ItemCode!))
                         .Select(w => new { w.ItemCode, w.WhsCode, w.OnHand })
                         .ToListAsync(ct);

        // Stock rows are summed per trimmed item and warehouse, with a null OnHand counted as 0.
        var available = onHand
            .GroupBy(w => (ItemCode: w.ItemCode!.Trim(), Warehouse: w.WhsCode!.Trim()))
            .ToDictionary(g => g.Key, g => g.Sum(w => w.OnHand ?? 0));

        var shortages = new List<TimeReceiptShortageDto>();
        foreach (var line in lines)
        {
            // A missing stock row counts as 0 available. Example: Requirement 8 and on hand 5 give
            // shortage 3; on hand of 8 or more drops the line.
            var onHandQty = available.TryGetValue((line.ItemCode, line.Warehouse), out var q) ? q : 0m;
            var shortage = line.Requirement - onHandQty;
            if (shortage > 0)
            {
                shortages.Add(new TimeReceiptShortageDto
                {
                    ItemCode = line.ItemCode,
                    ItemName = line.ItemName,
                    WarehouseCode = line.Warehouse,
                    Requirement = line.Requirement,
                    Available = onHandQty,
                    Shortage = shortage,
                    WarehouseUnit = line.WarehouseUnit?.Trim()
                });
            }
        }

        // Ordinal sorting by item code gives a culture-independent result order.
        return shortages.OrderBy(s => s.ItemCode, StringComparer.Ordinal).ToList();
    }
}
