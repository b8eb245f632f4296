using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService
    {
        /// <summary>
        /// Monthly on-time rate for finished orders (TCD_WORKORDERSTATUSVIEW) over the most recent
        /// <paramref name="months"/> months as (month-start, percent) — the same monthly series the
        /// Production efficiency, Material availability and Rework load lines carry, so the chart reads
        /// as one consistent set of lines. A month's rate is relevant / matched: among orders whose
        /// completion date falls in that month, orders completed within ±1 day of their planned finish
        /// (abs(CLOSEDAY − RETENTIONDATE) ≤ 1). A month with no finished orders charts as 0. One DB
        /// round-trip fetches the whole window; rows carry only the two date columns, so the grouping is
        /// done in memory.
        /// </summary>
        public async Task<List<MonthlyOnTimeRateDto>> GetLateV5Async(int months, CancellationToken cancellationToken = default)
        {
            // Zero or negative months is treated as 1, which returns only the current month.
            months = months > 0 ? months : 1;
            var today = DateTime.Today;
            var firstOfMonth = new DateTime(today.Year, today.Month, 1);
            // For example, with months = 6 in mid-May, oldest is 1 December.
            var oldest = firstOfMonth.AddMonths(-(months - 1));

            var rows = await this.beasContext.WorkOrderStatusesView
                .AsNoTracking()
                .Where(v => v.Status == "V"
                            && v.CompletionDate != null
                            && v.RetentionDate != null
                            && v.CompletionDate.Value.Date >= oldest)
                .Select(v => new
                {
                    Completion = v.CompletionDate!.Value.Date,
                    InsideGrace = Math.Abs((v.CompletionDate!.Value - v.RetentionDate!.Value).TotalDays) <= 1.0,
                })
                .ToListAsync(cancellationToken);

            var results = new List<MonthlyOnTimeRateDto>(months);
            for (int offset = months - 1; offset >= 0; offset--)
            {
                var monthStart = firstOfMonth.AddMonths(-offset);
                var monthEnd = monthStart.AddMonths(1);

                var finishedInMonth = 0;
                var onTimeInMonth = 0;
                foreach (var row in rows)
                {
                    // Rows completed after the current month match no bucket and are ignored.
                    if (row.Completion < monthStart || row.Completion >= monthEnd) continue;
                    finishedInMonth++;
                    if (row.InsideGrace) onTimeInMonth++;
                }

                // The decimal cast avoids integer division. For example, 18 on time out of 24
                // gives 75, not 0.
                var rate = finishedInMonth > 0 ? (decimal)onTimeInMonth / finishedInMonth * 100m : 0m;
                results.Add(new MonthlyOnTimeRateDto { MonthStart = monthStart, Percent = rate });
            }

            return results;
        }
    }
}
