/*
 * Compares the materials a work order operation would consume for a given quantity against
 * warehouse stock and returns the items that fall short. Open material lines for the operation are
 * read first, and the routing's confirm factor turns the quantity into a base quantity. Per-unit
 * quantities are then summed per trimmed item and warehouse. On-hand stock for those items is
 * summed under the same trimmed keys, and each requirement above its stock becomes a shortage
 * entry.
 */
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts
{
    public partial class TimeReceiptsService : ITimeReceiptsRepository
    {
        public async Task<IReadOnlyList<TimeReceiptShortageDto>> GetShortagesAsync(int docEntry, int lineNumber, int lineNumber2, decimal quantity, CancellationToken ct = default)
        {
            // Zero or negative ids are rejected with a 400 error before any query runs.
            if (docEntry <= 0 || lineNumber <= 0 || lineNumber2 <= 0)
            {
                throw new RenrizaOperationException("A shortage check needs its work order operation (docEntry, lineNumber, lineNumber2).", 400);
            }

            // A zero or negative quantity needs no material, so the result is empty and no queries
            // run.
            if (quantity <= 0m)
            {
                return Array.Empty<TimeReceiptShortageDto>();
            }

            // Only open lines count whose operation id is null, 0 or this operation, and that have
            // an item code and a positive per-unit stock quantity.
            var lines = await beasContext.WorkOrderMaterials.AsNoTracking()
                .Where(m => m.DocEntry == docEntry
                    && m.LineNumber == lineNumber
                    && m.Closed == false
                    && (m.OperationId == null || m.OperationId == 0 || m.OperationId == lineNumber2)
                    && m.ItemCode != null
                    && m.StockQuantity > 0)
                .Select(m => new
                {
                    m.ItemCode,
                    m.ItemName,
                    m.WarehouseCode,
                    m.WarehouseUnit,
                    PerUnit = m.StockQuantity!.Value
                })
                .ToListAsync(ct);

            if (lines.Count == 0)
            {
                return Array.Empty<TimeReceiptShortageDto>();
            }

            // FirstOrDefaultAsync yields null when no routing row matches.
            var routingConfirmFactor = await beasContext.WorkOrderRoutings.AsNoTracking()
                .Where(r => r.DocEntry == docEntry
                    && r.LineNumber == lineNumber
                    && r.PosId == lineNumber2)
                .Select(r => r.ConfirmFactor)
                .FirstOrDefaultAsync(ct);

            // A quantity of 10 with a factor of 2 gives a base quantity of 5; a missing, zero or
            // negative factor leaves it at 10.
            var baseQuantity = routingConfirmFactor.HasValue && routingConfirmFactor.Value > 0m
                ? quantity / routingConfirmFactor.Value
                : quantity;

            // Lines without a warehouse code are dropped, since their stock cannot be looked up.
            var withWarehouse = lines
                .Where(l => !string.IsNullOrWhiteSpace(l.WarehouseCode))
                .ToList();

            // Keys are trimmed so padded codes group together; several lines for one item and
            // warehouse have their per-unit quantities summed.
            var requirements = withWarehouse
                .GroupBy(l => (ItemCode: l.ItemCode.Trim(), Warehouse: l.WarehouseCode!.Trim()))
                .Select(g => new
                {
                    g.Key.ItemCode,
                    ItemName = g.First().ItemName,
                    Warehouse = g.Key.Warehouse,
                    WarehouseUnit = g.First().WarehouseUnit,
                    Requirement = g.Sum(l => l.PerUnit) * baseQuantity
                })
                .ToList();

            if (requirements.Count == 0)
            {
                return Array.Empty<TimeReceiptShortageDto>();
            }

            // These codes are untrimmed, as stored, so the database filter matches the stock rows'
            // raw codes.
            var itemCodes = lines
                .Select(l => l.ItemCode)
                .Distinct()
                .ToList();

            var onHand = await beasContext.ItemWarehouses.AsNoTracking()
                .Where(w => itemCodes.Contains(w.ItemCode))
                .Select(w => new { w.ItemCode, w.WhsCode, w.OnHand })
                .ToListAsync(ct);

            // Stock rows whose codes differ only by padding are merged, and a null on-hand counts
            // as 0.
            var onHandLookup = onHand
                .GroupBy(w => (ItemCode: w.ItemCode.Trim(), Warehouse: w.WhsCode.Trim()))
                .ToDictionary(g => g.Key, g => g.Sum(w => w.OnHand ?? 0m));

            var shortages = new List<TimeReceiptShortageDto>();

            foreach (var req in requirements)
            {
                // An item with no stock row in that warehouse counts as 0 available.
                var available = onHandLookup.TryGetValue((req.ItemCode, req.Warehouse), out var value)
                    ? value
                    : 0m;

                // A requirement of 12 against 5 on hand gives a shortage of 7; with 15 on hand the
                // item is skipped.
                var shortage = req.Requirement - available;
                if (shortage <= 0m)
                {
                    continue;
                }

                shortages.Add(new TimeReceiptShortageDto
                {
                    ItemCode = req.ItemCode,
                    ItemName = req.ItemName,
                    WarehouseCode = req.Warehouse,
                    Requirement = req.Requirement,
                    Available = available,
                    Shortage = shortage,
                    WarehouseUnit = req.WarehouseUnit?.Trim()
                });
            }

            // Ordinal ordering keeps the result order independent of culture.
            return shortages.OrderBy(s => s.ItemCode, StringComparer.Ordinal).ToList();
        }
    }
}
