using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.GoodsReceipt;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit;

/// <summary>
/// EF-Query-Backend für den Fertigungs-Cockpit-KPI. Window-Function-Sum
/// ließe sich elegant in EF Core 9 schreiben (LINQ window-functions stable),
/// aber wir brauchen hier nur Distinct-DocEntries + max-DocDate per
/// (WoId, WoPosId) + linearer Loop — dafür ist die LINQ flach genug.
/// </summary>
public partial class CockpitService : ICockpitRepository
{
    /// <summary>
    /// Liefert EIN <see cref="KpiPeriodValues"/>-Tupel: 7-Tage, 30-Tage und
    /// YTD-Werte gleichzeitig berechnet.
    /// </summary>
    public async Task<KpiPeriodValues> GetKpiSummaryAsync(
        CancellationToken cancellationToken = default)
    {
        // Date only, local time. Tomorrow is the exclusive upper bound, so positions ending at any
        // time today are still loaded.
        var today = DateTime.Today;
        var tomorrow = today.AddDays(1);
        var last7Start = today.AddDays(-7);
        var last30Start = today.AddDays(-30);
        var yearStart = new DateTime(today.Year, 1, 1);
        // Übergreifendes Window: WOs, die früh im Jahr begonnen wurden UND
        // sich auf alle drei Perioden auswirken können. Wir laden einmal
        // breit und filtern in-memory je Periode.
        var windowStart = last30Start < yearStart ? last30Start : yearStart;

        // Loads once for the widest window; each period is then filtered in memory by its own
        // start date.
        var woRows = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(p => p.EndDate != null && p.EndDate >= windowStart && p.EndDate < tomorrow)
            .Select(p => new
            {
                p.DocEntry,
                p.LineNumber,
                EndDate = p.EndDate!.Value,
                p.Closed,
                p.ClosedDate,
                QuantityMade = p.QuantityMade ?? 0m,
                QuantityPlanned = p.QuantityPlanned ?? 0m,
            })
            .ToListAsync(cancellationToken);

        // Translated to an SQL IN list. With no positions the list is empty and no receipts match.
        var docEntries = woRows.Select(r => r.DocEntry).Distinct().ToList();

        // Receipts nur einmal laden, Maxima in-memory.
        var receiptRows = await beasContext.GoodsReceiptLines
            .AsNoTracking()
            .Join(
                beasContext.GoodsReceipts.AsNoTracking(),
                l => l.DocEntry,
                h => h.DocEntry,
                (l, h) => new { l, h })
            .Where(x =>
                x.l.WoId != null &&
                docEntries.Contains(x.l.WoId!.Value) &&
                x.l.WoOperationId == 0 &&
                x.h.Canceled != "Y" &&
                x.h.DocDate != null)
            .Select(x => new
            {
                WoId = x.l.WoId!.Value,
                WoPosId = x.l.WoPosId ?? 0,
                x.h.DocDate,
            })
            .ToListAsync(cancellationToken);

        // Null position ids were mapped to 0. The lookup below must build its key with the same
        // property names and types, or every lookup misses.
        var receiptMaxByKey = receiptRows
            .GroupBy(x => new { x.WoId, x.WoPosId })
            .ToDictionary(g => g.Key, g => g.Max(x => x.DocDate));

        // Effective date: the closing date if closed with one, else the latest receipt date, else
        // the planned end. Time of day is dropped.
        var rows = woRows
            .Select(r => new
            {
                EeDate = r.Closed && r.ClosedDate.HasValue
                    ? r.ClosedDate.Value.Date
                    : (receiptMaxByKey.TryGetValue(new { WoId = r.DocEntry, WoPosId = r.LineNumber }, out var d) && d.HasValue
                        ? d.Value.Date
                        : r.EndDate.Date),
                r.Closed,
            })
            .ToList();

        return new KpiPeriodValues
        {
            Last7Days = Sum(last7Start),
            Last30Days = Sum(last30Start),
            Ytd = Sum(yearStart),
        };

        // Counts closed positions on or after the start date. Open positions are never counted.
        decimal Sum(DateTime from)
        {
            var total = 0m;
            foreach (var r in rows)
            {
                if (r.EeDate < from) continue;
                if (r.Closed) total++;
            }

            return total;
        }
    }
}
