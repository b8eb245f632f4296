/*
 * Helpers for exploding a work order position into material lines. They compute scrap factors from
 * routing operations, convert consumption quantities into warehouse units, look up prices with a
 * fallback valuation, and total line quantities. They also check unit-of-measure groups and tidy
 * material ids and operation links. ConvertToWarehouseUnitAsync writes StockQuantity and
 * UnitConversionFactor, and TotalQuantity reads both, so conversion has to run before totalling.
 */
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.ShortVariant;
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.WorkOrders.Explosion;

internal sealed partial class PositionExploder
{
    private static decimal RoutingScrapFactor(
        int behavior,
        List<BeasBusiness.Models.Item.ItemRouting.ItemRoutingDB> scrappingOperations,
        string shortVariant,
        string version,
        List<ItemMaterialDB> allLines,
        ItemMaterialDB master,
        int lineIndex)
    {
        var factor = 1m;
        // Walks operations from last to first, skipping any whose variant or version does not
        // match; ScrapFixedQty is a percentage.
        for (var opIndex = scrappingOperations.Count - 1; opIndex >= 0; opIndex--)
        {
            var operation = scrappingOperations[opIndex];
            if (!MatchesVariant(operation.ShortVariantDef, shortVariant)) continue;
            if (!MatchesVersion(operation.IVersionFrom, operation.IVersionTo, operation.IVersionRange, version)) continue;

            var scrapFactor = operation.ScrapFixedQty.GetValueOrDefault();
            switch (behavior)
            {
                // Only the operation the master line links to counts, and the last matching one in
                // the list wins; factor is still 1 here, so 10% scrap returns 1/0.9 ≈ 1.111.
                case 1:
                    if (operation.PositionId != master.LinkedOperation.GetValueOrDefault()) continue;
                    return factor / (1 - scrapFactor / 100m);
                case 2:
                    // FindLastIndex gives -1 when no line links to the operation, so any
                    // non-negative lineIndex then skips it; otherwise the operation only counts
                    // for lines at or before its last linked line.
                    var operationLine = allLines.FindLastIndex(l => l.LinkedOperation == operation.PositionId);
                    if (lineIndex > operationLine) continue;
                    factor /= 1 - scrapFactor / 100m;
                    break;
                default:
                    // Compounds every matching operation, for example 10% and 20% give 1/0.9/0.8 ≈
                    // 1.389.
                    factor /= 1 - scrapFactor / 100m;
                    break;
            }
        }
        return factor;
    }

    private async Task<decimal> ConvertToWarehouseUnitAsync(WorkOrderMaterialDB line, int? uomGroupEntry, bool refuseUndefined, CancellationToken ct)
    {
        var from = (line.WarehouseUnit ?? string.Empty).Trim();
        var to = (line.ConsumptionUnit ?? string.Empty).Trim();
        // The lookup converts from the consumption unit into the warehouse unit; equal trimmed
        // units skip it and take the identity path below.
        if (to != from)
        {
            var conversion = await lookups.ConvertAsync(to, from,
                line.Dimension1.GetValueOrDefault(), line.Dimension2.GetValueOrDefault(),
                line.Dimension3.GetValueOrDefault(), line.Density.GetValueOrDefault(),
                uomGroupEntry, line.ConsumptionQuantity.GetValueOrDefault(), ct);
            if (conversion is { Multiplier: not 0m })
            {
                // The stored factor is the inverse of the multiplier, so a multiplier of 4 gives
                // 0.25.
                line.UnitConversionFactor = 1m / conversion.Value.Multiplier;
                line.StockQuantity = conversion.Value.Converted;
                return 1m / conversion.Value.Multiplier;
            }

            // Throws only when the lookup returned nothing; a zero multiplier or units that differ
            // only in case fall through to the identity conversion instead.
            if (refuseUndefined && conversion is null && to.Length > 0 && from.Length > 0
                && !string.Equals(to, from, StringComparison.OrdinalIgnoreCase))
            {
                var item = (line.ItemCode ?? string.Empty).Trim();
                throw new LocalizedValidationException(
                    "SYSTEM.MESSAGES.ERRORS.UOM_CONVERSION_MISSING",
                    $"No usable conversion is defined between the units {to} and {from} (item {item}).",
                    new Dictionary<string, object> { ["from"] = to, ["to"] = from, ["item"] = item });
            }
        }

        // Identity conversion: the stock quantity equals the consumption quantity and the factor
        // is 1.
        line.StockQuantity = line.ConsumptionQuantity;
        line.UnitConversionFactor = 1m;
        return 1m;
    }

    private async Task<decimal> PriceAsync(
        string itemCode, string warehouse, decimal stockQuantity, string cardCode,
        string valuation, string secondValuation, CancellationToken ct)
    {
        var whs = (warehouse ?? string.Empty).Trim();
        var price = await lookups.PriceAsync(valuation, itemCode, whs, stockQuantity, cardCode, ct);
        // The second valuation is tried only for a zero price on a non-negative quantity, and not
        // when it is "N".
        if (price == 0m && stockQuantity >= 0 && secondValuation != "N")
            price = await lookups.PriceAsync(secondValuation, itemCode, whs, stockQuantity, cardCode, ct);
        return price;
    }

    private static decimal TotalQuantity(WorkOrderMaterialDB line, decimal positionQuantity)
    {
        // With QuantityPer 0 the stock quantity is a fixed amount, with no scaling, scrap or
        // waste; a null QuantityPer divides by 1. Example: stock 2, position 10, per 1, scrap 3,
        // factor 0.5, waste 1 gives 20 + 6 + 1 = 27 before rounding.
        var quantity = line.QuantityPer == 0
            ? (line.StockQuantity ?? 0)
            : (((line.StockQuantity ?? 0) * positionQuantity) / (line.QuantityPer ?? 1))
                + (line.Scrap ?? 0) / (line.UnitConversionFactor == 0 ? 1 : line.UnitConversionFactor ?? 1)
                + (line.WasteQuantityWarehouse ?? 0);
        return WorkOrderMaterialQuantity.Round(quantity, line.RoundType, line.RoundDecimals);
    }

    private async Task<bool> IsActiveUnitOfGroupAsync(int? uomGroupEntry, string unitName, CancellationToken ct)
    {
        // A missing group or unit name answers false without any query.
        if (uomGroupEntry is null || string.IsNullOrEmpty(unitName)) return false;
        return await RememberAsync($"unitofgroup:{uomGroupEntry}\u0001{unitName}", async () =>
        {
            var activeUnits = await beasContext.UomGroupLines.AsNoTracking()
                .Where(l => l.UgpEntry == uomGroupEntry && l.IsActive == "Y")
                .Select(l => l.UomEntry).ToListAsync(ct);
            // With no active units in the group the second query is skipped; the unit name must
            // match exactly.
            return activeUnits.Count > 0 && await beasContext.UnitsOfMeasure.AsNoTracking()
                .AnyAsync(u => activeUnits.Contains(u.UomEntry) && u.UomName == unitName, ct);
        });
    }

    /// <summary>
    /// Raises the BOM line id of each line (except the last) until no other line of the same
    /// work order line shares it, trying at most 200 times per line.
    /// </summary>
    private static void DeduplicateMaterialIds(List<WorkOrderMaterialDB> materials)
    {
        // The last line is never changed, so earlier lines move away from it. For ids 5, 5, 5 on
        // one line number the result is 6, 7, 5.
        for (var i = 0; i < materials.Count - 1; i++)
        {
            var line = materials[i];
            for (var attempt = 0; attempt < 200; attempt++)
            {
                // Each line is compared with all others, including lines already processed; if a
                // clash remains after 200 attempts it is kept.
                var clash = materials.Where((other, position) => position != i)
                    .Any(other => other.LineNumber == line.LineNumber && other.BomLineId == line.BomLineId);
                if (!clash) break;
                line.BomLineId++;
            }
        }
    }

    /// <summary>
    /// Turns material links stored as negated routing position ids back into positive ids and,
    /// where an operation of the same line originates from that position outside a phantom
    /// assembly group, points the link at that operation instead.
    /// </summary>
    private static void ResolveLinksThroughPhantoms(Run run)
    {
        foreach (var line in run.Materials.Where(line => line.OperationId.GetValueOrDefault() < 0))
        {
            // The link is made positive first, so it keeps the routing position id when no
            // matching operation exists; otherwise the first match in the operation order is used.
            var masterOperation = -line.OperationId!.Value;
            line.OperationId = masterOperation;
            var assemblyPositionId = run.Operations.FirstOrDefault(o =>
                    o.LineNumber == line.LineNumber && o.OriginalPositionId == masterOperation && string.IsNullOrEmpty(o.PhantomAssemblyGroup))
                ?.PosId;
            if (assemblyPositionId is not null)
                line.OperationId = assemblyPositionId;
        }
    }
}
