using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.GoodsReceipt;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit;

public partial class CockpitService : ICockpitRepository
{
    // ========================================================================
    // THROUGHPUT — weekly output
    // ========================================================================

    public async Task<ThroughputWeeklyDto>
    GetThroughputWeekly(int weeks = 26, CancellationToken cancellationToken = default)
    {
        // Clamps to 1..104; 0 or negative yields one week, anything above 104 is capped.
        if (weeks < 1) weeks = 1;
        if (weeks > 104) weeks = 104;

        var today = DateTime.Today;
        // Exclusive upper bound: a receipt timestamped later today still counts, since DocDate <
        // tomorrow includes all of today.
        var tomorrow = today.AddDays(1);

        // ISO-week Monday: find the Monday *of this ISO week*, then walk back (weeks-1) weeks.
        int dowIso = ((int)today.DayOfWeek + 6) % 7; // 0=Mon … 6=Sun
        var thisWeekMonday = today.AddDays(-dowIso);
        // With weeks = 26 this is 25 weeks before this Monday, so the current partial week is the
        // last point.
        var firstWeekStart = thisWeekMonday.AddDays(-(weeks - 1) * 7);

        // ----------------------------------------------------------------
        // GoodsReceiptLine ← GoodsReceipt: both come from the same
        // DbContext, so a single server-side join is possible.
        // AsNoTracking: these are read-only query rows.
        // Filter: WoId != null  AND  WoOperationId == 0  AND
        //         Canceled != 'Y'  AND  DocDate is in the requested range.
        // Projection keeps only DocDate (grouping key) and Quantity (sum target).
        // ----------------------------------------------------------------
        var rows = await beasContext.GoodsReceiptLines
            .AsNoTracking()
            .Join(
                beasContext.GoodsReceipts.AsNoTracking(),
                l => l.DocEntry,
                h => h.DocEntry,
                (l, h) => new { l, h })
            .Where(t =>
                t.l.WoId != null
                && t.l.WoOperationId == 0
                && t.h.Canceled != "Y"
                && t.h.DocDate != null
                && t.h.DocDate >= firstWeekStart
                && t.h.DocDate < tomorrow)
            .Select(t => new
            {
                DocDate = t.h.DocDate!.Value,
                Quantity = t.l.Quantity
            })
            .ToListAsync(cancellationToken);

        // ----------------------------------------------------------------
        // Strip the time component, then group by the Monday of the
        // receipt's week and sum per week.
        // ----------------------------------------------------------------
        static DateTime StripDate(DateTime dt) =>
            new DateTime(dt.Year, dt.Month, dt.Day);

        // Same Monday rule as the range start, so every key matches one of the Mondays the loop
        // below generates; a receipt on Sunday 2024-03-10 maps to Monday 2024-03-04.
        static DateTime WeekMonday(DateTime d) =>
            d.AddDays(-(((int)d.DayOfWeek + 6) % 7));

        // Grouping runs in memory after ToListAsync; null quantities add nothing to the sum.
        var dayTotals = rows
            .GroupBy(r => WeekMonday(StripDate(r.DocDate)))
            .ToDictionary(g => g.Key, g => g.Sum(r => r.Quantity ?? 0m));

        // ----------------------------------------------------------------
        // Build the ISO-week result, one point per week.
        // Week label = "yyyy-Www" (ISO-8601 week).
        // ----------------------------------------------------------------
        var weeksOut = new List<ThroughputWeekPoint>(weeks);
        for (var w = 0; w < weeks; w++)
        {
            var monday = firstWeekStart.AddDays(w * 7);
            // TryGetValue leaves units at 0 for weeks with no receipts, so every week appears in
            // the output.
            dayTotals.TryGetValue(monday, out var units); // missing weeks → 0
            // ISO year is taken from the Monday, so a week starting late in December can belong to
            // next year's ISO week 1, or early January to the previous year's week 52/53.
            var isoYear = System.Globalization.ISOWeek.GetYear(monday);
            var isoWeekNo = System.Globalization.ISOWeek.GetWeekOfYear(monday);
            weeksOut.Add(new ThroughputWeekPoint
            {
                Week = $"{isoYear:D4}-W{isoWeekNo:D2}",
                Units = units
            });
        }

        return new ThroughputWeeklyDto { Weeks = weeksOut };
    }
}
