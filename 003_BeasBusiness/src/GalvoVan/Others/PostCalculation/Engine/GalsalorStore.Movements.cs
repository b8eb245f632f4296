/*
 * Loads every goods receipt line and goods issue line booked on one work order within a period,
 * each joined to its item record, and returns them as one list. Both queries share the same
 * filter, join, ordering and column set, so the two row types line up. Receipt rows are mapped
 * through _AsGre and issue rows through _AsGreAf.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.GoodsIssue;
using BeasBusiness.Models.GoodsReceipt;
using BeasBusiness.Models.Item;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.PostCalculation.Engine;

/// <summary>
/// Rohdaten-Zugriff (nur lesend, ohne Tracking) für den Nachkalkulations-Lauf.
/// Zentralisiert alle Konventionen (WO-Typ = 67, Rate-Skip, POS/VAR-Mapping, ...),
/// damit ein späteres Umhängen auf neue Tabellen nur an dieser Stelle nötig ist.
/// </summary>
internal sealed partial class GalsalorStore
{
    /// <summary>
    /// Beide Warenbewegungs-Quellen für eine WO im Zeitraum in einheitliches Provider-Format.
    /// </summary>
    public async Task<List<GalsalorMovement>> LoadMovementsAsync(
        int docEntry, DateTime periodStart, DateTime periodEnd,
        bool continuous, bool directRate, CancellationToken ct)
    {
        // The period is half-open, so a line dated exactly periodEnd belongs to the next period.
        // The inner join drops lines with no matching item.
        var grePeriodRows = await dbContext.GoodsReceiptLines.AsNoTracking()
            .Where(l => l.WoId == docEntry
                && l.DocDate >= periodStart && l.DocDate < periodEnd)
            .Join(dbContext.Items.AsNoTracking(), l => l.ItemCode, i => i.ItemCode,
                (l, i) => new { l, i })
            .OrderBy(h => h.l.DocEntry).ThenBy(h => h.l.LineNum)
            .Select(h => new
            {
                h.l.WoPosId, h.l.WoOperationId, h.l.LineNum, h.l.WhsCode, h.l.DocEntry,
                h.l.Price, h.l.Rate, h.l.StockPrice, h.l.NumPerMsr, h.l.Quantity,
                h.l.ItemCode, h.l.Description,
                h.i.ValuationMethod, h.i.CostCenter
            })
            .ToListAsync(ct);

        // Awaited after the receipt query because one DbContext cannot run two queries at once.
        var giRows = await dbContext.GoodsIssueLines.AsNoTracking()
            .Where(l => l.WoId == docEntry
                && l.DocDate >= periodStart && l.DocDate < periodEnd)
            .Join(dbContext.Items.AsNoTracking(), l => l.ItemCode, i => i.ItemCode,
                (l, i) => new { l, i })
            .OrderBy(h => h.l.DocEntry).ThenBy(h => h.l.LineNum)
            .Select(h => new
            {
                h.l.WoPosId, h.l.WoOperationId, h.l.LineNum, h.l.WhsCode, h.l.DocEntry,
                h.l.Price, h.l.Rate, h.l.StockPrice, h.l.NumPerMsr, h.l.Quantity,
                h.l.ItemCode, h.l.Description,
                h.i.ValuationMethod, h.i.CostCenter
            })
            .ToListAsync(ct);

        // Receipts come first and keep their DocEntry/LineNum order, so 2 receipt rows and 3 issue
        // rows give entries 0–1 as receipts.
        var result = grePeriodRows.Select(_AsGre).ToList();
        // Issues are appended after the receipts, also in DocEntry/LineNum order.
        result.AddRange(giRows.Select(_AsGreAf));
        return result;
    }
}
