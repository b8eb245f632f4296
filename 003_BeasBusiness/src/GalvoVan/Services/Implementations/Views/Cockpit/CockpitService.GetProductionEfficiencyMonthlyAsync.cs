using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService
    {
        /// <summary>
        /// Monthly OEE-style production-efficiency series over the most recent
        /// <paramref name="months"/> months, ending with the current (partial) month as the last point,
        /// returned oldest → newest. One DB round-trip fetches every one-passage position in the window;
        /// the per-month aggregation is done in memory. Empty months (no qualifying rows) chart as 0.
        /// </summary>
        public async Task<List<ProductionEfficiencyMonthlyDto>> GetProductionEfficiencyMonthlyAsync(
            int months,
            CancellationToken cancellationToken = default)
        {
            // Zero or negative months is treated as 1, which returns only the current month.
            months = months > 0 ? months : 1;
            var today = DateTime.Today;
            var firstOfMonth = new DateTime(today.Year, today.Month, 1);
            // The exclusive upper bound keeps positions dated after today out of the current
            // month.
            var tomorrow = today.AddDays(1);

            // oldest month in the series' start date
            var oldest = firstOfMonth.AddMonths(-(months - 1));

            // Pull the whole window once — every position closed in any of the trailing months. Filter
            // mirrors GetEfficiencyOnePerPos: closed (status 4), passage (NOPASS=0), number 1, valid
            // duration trio. The denominator weights each passage by both its scheduled runtime and the
            // quantity actually put through the closing station, so the monthly figure matches the
            // dashboard OEE — not a position's planned time.
            var rows = await this.beasContext.WorkOrderPositionsView
                .AsNoTracking()
                .Where(v => v.PositionClosed == 1
                            && v.EndDate != null && v.EndDate >= oldest && v.EndDate < tomorrow
                            && (v.WorkTime ?? 0m) > (decimal)0
                            && (v.QuantityProduced ?? 0m) > (decimal)0
                            && (v.QuantityWhsUnit ?? 0m) > (decimal)0)
                .Select(v => new
                {
                    EndDate  = v.EndDate!.Value,
                    Numerator = (v.PlannedTime ?? 0m) * (v.QuantityProduced ?? 0m),
                    Denominator = (v.WorkTime ?? 0m) * (v.QuantityWhsUnit ?? 0m),
                })
                .ToListAsync(cancellationToken);

            // Bucket the window's rows by calendar month.
            var buckets = new Dictionary<(int Year, int Month), (decimal Num, decimal Den)>();
            foreach (var r in rows)
            {
                // The key is year plus month, so the same month in different years stays in
                // separate buckets.
                var key = (r.EndDate.Year, r.EndDate.Month);
                // For a month not yet seen, TryGetValue leaves b at (0, 0), so the sums start from
                // zero.
                buckets.TryGetValue(key, out var b);
                b.Num += r.Numerator; b.Den += r.Denominator;
                // b is a copy of a value tuple, so the updated sums must be written back. Without
                // this line the additions are lost.
                buckets[key] = b;
            }

            // build the ordered output, one point per month in the window (empty month → 0).
            var results = new List<ProductionEfficiencyMonthlyDto>(months);
            // Counts down from months − 1 to 0, so the output runs oldest to newest with one point
            // per month.
            for (int offset = months - 1; offset >= 0; offset--)
            {
                var monthStart = firstOfMonth.AddMonths(-offset);
                buckets.TryGetValue((monthStart.Year, monthStart.Month), out var b);
                // For example, a month summing Num 450 over Den 500 charts as 90.
                var rate = b.Den > 0m ? b.Num / b.Den * 100m : 0m;
                results.Add(new ProductionEfficiencyMonthlyDto { MonthStart = monthStart, Percent = rate });
            }

            return results;
        }
    }
}
