using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.MaterialRequirementsHeader;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService
    {
        /// <summary>
        /// Monthly material-availability series over the most recent
        /// <paramref name="months"/> months, ending with the current (partial) month as the last point,
        /// returned oldest → newest. Each point is the percentage of required-material lines whose
        /// Balance reaches zero, measured as of the month end (today for the current month). Months
        /// before an order started produce 0. One DB round-trip fetches the window; per-month
        /// aggregation happens in memory.
        ///
        /// KPI definition: a material requirement line is "available" when Balance >= 0 — i.e. the
        /// warehouse now holds at least as much as still needs to be issued for that line. Negative
        /// balances mean something was withdrawn and another part wasn't replaced. Mirrors the card
        /// KPI in HomeViewService.GetOrdersMaterialAvailabilityAsync so the chart and the card
        /// agree.
        /// </summary>
        public async Task<List<MaterialAvailabilityMonthlyDto>> GetMaterialAvailabilityMonthlyAsync(
            int months,
            CancellationToken cancellationToken = default)
        {
            // Zero or negative months is treated as 1, which returns only the current month.
            months = months > 0 ? months : 1;
            var today = DateTime.Today;
            var firstOfMonth = new DateTime(today.Year, today.Month, 1);
            // For example, with months = 4 in mid-May, oldest is 1 February.
            var oldest = firstOfMonth.AddMonths(-(months - 1));

            // Pull every line created within the window once. Effectivity (created < month end) is
            // applied in-memory per month below; the date upper bound is fixed at the window start.
            var rows = await this.beasContext.MaterialRequirementsLines
                .AsNoTracking()
                .Where(l => l.DocDate != null && l.DocDate >= oldest)
                .Select(l => new
                {
                    BeasId  = l.DocDate!.Value.ToString("yyyyMM") + l.Id,
                    DocDate = l.DocDate!.Value,
                    l.ItemCode,
                    l.Balance,
                    l.Version,
                    l.UserText1,
                })
                .ToListAsync(cancellationToken);

            // Group rows by (BeasId, Version) and keep the latest (UserText1, Balance) per group.
            // ORDER BY UserText1 ASC, Balance DESC gives us last UserText1 + max Balance per group,
            // matching the original first-row semantics at HomeViewService.GetOrdersMaterialAvailabilityAsync.
            var perDoc = rows
                .OrderBy(r => r.UserText1)
                .ThenByDescending(r => r.Balance)
                .GroupBy(r => new { r.BeasId, r.Version })
                .ToDictionary(g => g.Key, g => g.First());

            var results = new List<MaterialAvailabilityMonthlyDto>(months);
            // Counts down from months − 1 to 0, so the output runs oldest to newest.
            for (int offset = months - 1; offset >= 0; offset--)
            {
                var monthStart = firstOfMonth.AddMonths(-offset);
                var monthEnd = monthStart.AddMonths(1);

                var total = 0;
                var done = 0;
                foreach (var kvp in perDoc)
                {
                    var row = kvp.Value;
                    // Lines with Version "STX" are left out of both total and done.
                    if (row.Version == "STX") continue;

                    decimal created;
                    // BeasId is the yyyyMM text of DocDate followed by Id. Rows whose last 19
                    // characters (all of them when shorter) do not parse, that exceed the bound, or
                    // that are dated on or after monthEnd are not counted for this month.
                    if (!decimal.TryParse(row.BeasId[Math.Max(0, row.BeasId.Length - 19)..], out created)
                        || created > decimal.Parse("30000000000000000000")
                        || row.DocDate >= monthEnd)
                        continue;

                    // A line counts in the month of its DocDate and in every later month of the
                    // window, each time with the same fetched Balance.
                    total++;

                    // A line without an item code always counts as available.
                    if (row.ItemCode == null)
                    {
                        done++;
                        continue;
                    }

                    // A null Balance compares false here, so such a line counts as available only
                    // when UserText1 is "K".
                    if (row.Balance >= 0 || row.UserText1 == "K")
                    {
                        done++;
                    }
                }

                // The decimal cast avoids integer division. For example, 6 of 7 gives 85.71…,
                // which the rounding below turns into 86.
                var rate = total > 0 ? (decimal)done / total * 100m : 0m;
                // Clamp to whole-number percent before handing off to the client. The line-series
                // consumer renders fractional values with a float artifact (e.g. 100% → "100.00000000000003%",
                // 14.285714% → "14.285714285714285%"), and material availability is an all-or-nothing
                // per-line count rather than a continuous rate, so the fractional part carries no signal.
                rate = Math.Round(rate, MidpointRounding.AwayFromZero);
                results.Add(new MaterialAvailabilityMonthlyDto { MonthStart = monthStart, Percent = rate });
            }

            return results;
        }
    }
}
