using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService
    {
        /// <summary>
        /// Monthly on-time rate for one-passage positions (TCD_WORKORDERPOSITIONSVIEW) over the most
        /// recent <paramref name="months"/> months as (month-start, percent) — the same monthly series
        /// the Production efficiency, Material availability and Late orders lines carry. A month's rate
        /// is scheduled-on-time / closed: among positions finished in that month, those finished on or
        /// before their delivery date. A month with no finished positions charts as 0. One DB
        /// round-trip fetches the whole window; the per-month grouping is done in memory.
        /// </summary>
        public async Task<List<MonthlyOnTimeRateDto>> GetScheduleAdherenceMonthlyAsync(
            int months,
            CancellationToken cancellationToken = default)
        {
            // Zero or negative months is treated as 1, which returns only the current month.
            months = months > 0 ? months : 1;
            var today = DateTime.Today;
            var firstOfMonth = new DateTime(today.Year, today.Month, 1);
            var tomorrow = today.AddDays(1);
            var oldest = firstOfMonth.AddMonths(-(months - 1));

            // Positions without a DeliveryDate are filtered out, so they count in neither total nor
            // onTime.
            var rows = await this.beasContext.WorkOrderPositionsView
                .AsNoTracking()
                .Where(v => v.PositionClosed == 1
                            && v.EndDate != null
                            && v.EndDate >= oldest && v.EndDate < tomorrow
                            && v.DeliveryDate != null)
                .Select(v => new
                {
                    EndDate = v.EndDate!.Value,
                    OnTime  = v.EndDate!.Value.Date <= v.DeliveryDate!.Value.Date,
                })
                .ToListAsync(cancellationToken);

            var results = new List<MonthlyOnTimeRateDto>(months);
            for (int offset = months - 1; offset >= 0; offset--)
            {
                var monthStart = firstOfMonth.AddMonths(-offset);
                var monthEnd = monthStart.AddMonths(1);

                var total = 0;
                var onTime = 0;
                foreach (var row in rows)
                {
                    // monthEnd is exclusive, so a row stamped at midnight on the 1st belongs to
                    // the new month.
                    if (row.EndDate < monthStart || row.EndDate >= monthEnd) continue;
                    total++;
                    if (row.OnTime) onTime++;
                }

                // The decimal cast avoids integer division. For example, 3 of 4 gives 75.
                var rate = total > 0 ? (decimal)onTime / total * 100m : 0m;
                results.Add(new MonthlyOnTimeRateDto { MonthStart = monthStart, Percent = rate });
            }

            return results;
        }
    }
}
