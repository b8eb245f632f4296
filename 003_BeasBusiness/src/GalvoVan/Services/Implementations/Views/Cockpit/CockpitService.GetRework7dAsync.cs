using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.MaterialRequirementsHeader;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService
    {
        /// <summary>
        /// Monthly rework-issuance load over the most recent <paramref name="months"/> months,
        /// ending with the current (partial) month as the last point, oldest → newest. Per month: the
        /// count of CUSTOMERWORKLOAD-marked lines on MATERIALREQUIREMENTS prod-issue docs created in
        /// that month × 100 — a 1-minute-suspension-per-rework proxy (rework time off the
        /// Production-end critical path). One DB round-trip fetches the window; the per-month
        /// aggregation is done in memory. Every month appears in the output, with 0 where no
        /// rework issuances were recorded.
        /// </summary>
        public async Task<List<ReworkMonthlyDto>> GetReworkMonthlyAsync(int months, CancellationToken cancellationToken = default)
        {
            // Zero or negative months is treated as 1, which returns only the current month.
            months = months > 0 ? months : 1;
            var today = DateTime.Today;
            var firstOfMonth = new DateTime(today.Year, today.Month, 1);
            // For example, with months = 3 in mid-May, oldest is 1 March.
            var oldest = firstOfMonth.AddMonths(-(months - 1));

            // All rework-issuance lines (TASKID set) created since the start of the window on prod-issue
            // docs. v7 welded lines have TaskId NULL and are deliberately excluded. Pull the whole window
            // once; the alias join recovers the customer item (MATERIALREQUIREMENTS stores beaSys_Item).
            var rows = await (
                from line in this.beasContext.MaterialRequirementsLines.AsNoTracking()
                where line.DocDate != null && line.DocDate >= oldest && line.TaskId != null
                join alias in this.beasContext.ItemAliases.AsNoTracking()
                    on new { Item = line.ItemCode, Side = MaterialRequirementsMain.MaterialSideCustomer } equals new { alias.Item, alias.Side }
                where alias.UserText1 == MaterialRequirementsMain.CustomerWorkloadMark
                select line.DocDate!.Value
            ).ToListAsync(cancellationToken);

            // Bucket by month and scale to ×100 (1-minute suspension per rework).
            var byMonth = rows
                .GroupBy(d => new DateTime(d.Year, d.Month, 1))
                .ToDictionary(g => g.Key, g => (decimal)g.Count() * ReworkLoadConstants.AdjustmentSusMinutesReworkOne);

            var results = new List<ReworkMonthlyDto>(months);
            for (int offset = months - 1; offset >= 0; offset--)
            {
                var monthStart = firstOfMonth.AddMonths(-offset);
                // The grouping keys are first-of-month dates at midnight, so they match monthStart
                // exactly. A month with no rework lines leaves mins at 0.
                byMonth.TryGetValue(monthStart, out var mins);
                results.Add(new ReworkMonthlyDto { MonthStart = monthStart, RateMins = mins });
            }

            return results;
        }
    }
}
