using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService
    {
        /// <summary>
        /// Computes the efficiency rate per trailing window (7 / 30 days) and calendar YTD as the sum of
        /// planned time × produced quantity over the sum of worked time × warehouse-unit quantity across
        /// every closed position dated in the window. One DB round-trip fetches the qualifying positions
        /// for the fully covered range, then sums in memory per window. Positions without an end date
        /// are excluded because they have no date to bucket.
        /// </summary>
        public async Task<KpiPeriodValues> GetKpiPeriodValuesAsync(CancellationToken cancellationToken = default)
        {
            var today = DateTime.Today;
            var tomorrow = today.AddDays(1);
            // Rows are bounded by tomorrow (exclusive), so the 7-day window covers today plus the
            // 7 days before it.
            var last7Start = today.AddDays(-7);
            var last30Start = today.AddDays(-30);
            var ytdStart = new DateTime(today.Year, 1, 1);
            // Picks the earlier of the two starts so that one fetch covers both windows. On 10
            // March, 1 January is earlier. On 10 January, 11 December is earlier.
            var windowStart = last30Start < ytdStart ? last30Start : ytdStart;

            // Completed passages dated inside the window, fetched once — the 30-day and YTD windows
            // both fall inside it, so the in-memory bucketing sums match a per-window DB query.
            var rows = await this.beasContext.WorkOrderPositionsView
                .AsNoTracking()
                .Where(v => v.PositionClosed == 1
                            && v.EndDate != null && v.EndDate >= windowStart && v.EndDate < tomorrow
                            && v.WorkTime > 0
                            && v.QuantityProduced > 0
                            && v.QuantityWhsUnit > 0)
                .Select(v => new { EndDate = v.EndDate!.Value, Numerator = (v.PlannedTime ?? 0m) * (v.QuantityProduced ?? 0m), Denominator = (v.WorkTime ?? 0m) * (v.QuantityWhsUnit ?? 0m) })
                .ToListAsync(cancellationToken);

            // The rows already end before tomorrow, so only the lower bound is checked. The rate
            // is a ratio of sums, not an average of per-row ratios.
            decimal WindowRatePercent(DateTime windowStart)
            {
                var sumNum = 0m;
                var sumDen = 0m;
                foreach (var r in rows)
                {
                    if (r.EndDate < windowStart) continue;
                    sumNum += r.Numerator;
                    sumDen += r.Denominator;
                }

                // The filter keeps only positive denominators, so the result is 0 only when the
                // window has no rows. For example, 90 / 120 gives 75.
                return sumDen > 0m ? sumNum / sumDen * 100m : 0m;
            }

            return new KpiPeriodValues
            {
                Last7Days  = WindowRatePercent(last7Start),
                Last30Days = WindowRatePercent(last30Start),
                Ytd        = WindowRatePercent(ytdStart),
            };
        }
    }
}
