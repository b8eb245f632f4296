/*
 * Reads the material lines of one work order from the database, joins them to item master data,
 * and converts them into GalsalorBomLine objects for the post-calculation engine. A single
 * asynchronous query does the database work. The conversion to the engine's field formats then
 * runs in memory on the loaded rows.
 */
using BeasBusiness.Models.Item;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BeasBusiness.Others.PostCalculation.Engine;

internal sealed partial class GalsalorStore
{
    /// <summary>
    /// Liest die Materialzeilen eines Fertigungsauftrags samt Artikelstammdaten
    /// (Artikel über ItemCode, fehlender Artikel liefert leere Stammdatenfelder).
    /// </summary>
    private async Task<List<GalsalorBomLine>> LoadBomAsync(int docEntry, List<GalsalorPosition> positions, CancellationToken ct = default)
    {
        // GroupJoin followed by SelectMany over DefaultIfEmpty forms a left outer join, so a
        // material line without a matching item still yields one row, with the four item fields
        // null. An ItemCode that matches several items yields one row per match. AsNoTracking
        // keeps the loaded entities out of the change tracker, since nothing here is saved.
        var rows = await dbContext.WorkOrderMaterials
            .AsNoTracking()
            .Where(s => s.DocEntry == docEntry)
            .GroupJoin(
                dbContext.Items.AsNoTracking(),
                s => s.ItemCode, i => i.ItemCode,
                (s, items) => new { s, items })
            .SelectMany(x => x.items.DefaultIfEmpty(),
                (x, item) => new
                {
                    x.s.LineNumber,
                    x.s.BomLineId,
                    x.s.ItemCode,
                    x.s.MaterialCost,
                    x.s.FullCostSurcharge,
                    x.s.MarginalCostSurcharge,
                    x.s.ToLineNumber,
                    x.s.RoundType,
                    x.s.RoundDecimals,
                    x.s.WarehouseCode,
                    x.s.PositionText,
                    x.s.WarehouseUnit,
                    x.s.StatusIcon,
                    x.s.ColorId,
                    x.s.Closed,
                    x.s.ItemName,
                    x.s.DrawingNumber,
                    x.s.QuantityPer,
                    x.s.ConsumptionQuantity,
                    x.s.WasteQuantity,
                    x.s.DontBookScrap,
                    x.s.Scrap,
                    x.s.UnitConversionFactor,
                    DefaultWarehouse = item != null ? item.DefaultWarehouse : null,
                    ProfitCenter = item != null ? item.CostCenter : null,
                    ProcurementMethod = item != null ? item.ProcurementMethod : null,
                    AveragePrice = item != null ? item.AvgPrice : null
                })
            .ToListAsync(ct);

        // ToDictionary throws if positions is null or if two positions share a LineNumber, so the
        // call fails before any conversion happens.
        var byLine = positions.ToDictionary(p => p.LineNumber);

        // Runs in memory on the loaded list: a null ColorId becomes 0, the Closed flag becomes "J"
        // or "N", the nullable rounding values turn into strings or stay null, and StockQuantity
        // takes the consumption quantity.
        return rows
            .Select(r => new GalsalorBomLine
            {
                LineNumber = r.LineNumber,
                PositionId = r.BomLineId,
                ItemCode = r.ItemCode,
                MaterialCost = r.MaterialCost,
                FullSurcharge = r.FullCostSurcharge,
                MarginalSurcharge = r.MarginalCostSurcharge,
                SubassemblyLine = r.ToLineNumber,
                RoundType = r.RoundType?.ToString(),
                RoundDecimals = r.RoundDecimals?.ToString(),
                WhsCode = r.WarehouseCode,
                PositionText = r.PositionText,
                StockUnit = r.WarehouseUnit,
                Bitmap = r.StatusIcon,
                ColorId = r.ColorId ?? 0,
                Closed = r.Closed ? "J" : "N",
                Description = r.ItemName,
                DrawingNumber = r.DrawingNumber,
                StockQuantity = r.ConsumptionQuantity,
                ItemProfitCenter = r.ProfitCenter,
                ProcurementMethod = r.ProcurementMethod,
                AveragePrice = r.AveragePrice
            })
            .ToList();
    }
}
