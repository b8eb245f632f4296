/*
 * Computes monthly production efficiency for a trailing window of calendar months ending with the
 * current month, from closed work order positions. Per-position products are loaded from the
 * database, summed per month in memory, and turned into one ordered point per month, with a null
 * value for months that have no data.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        public async Task<ProductionEfficiencyMonthlyDto> GetProductionEfficiencyMonthlyAsync(
            int months,
            CancellationToken cancellationToken = default)
        {
            // The window is held to 1..60 months, so 0 becomes 1 and 100 becomes 60.
            if (months < 1)
            {
                months = 1;
            }

            if (months > 60)
            {
                months = 60;
            }

            var today = DateTime.Today;
            // Using tomorrow as an exclusive bound includes any end time during today.
            var tomorrow = today.AddDays(1);
            // With months = 3 in March, this gives January 1 of the same year.
            var firstMonth = new DateTime(today.Year, today.Month, 1).AddMonths(-(months - 1));

            var rows = await beasContext.WorkOrderPositionsView
                .AsNoTracking()
                .Where(v =>
                    v.PositionClosed == 1 &&
                    v.EndDate != null &&
                    v.EndDate >= firstMonth &&
                    v.EndDate < tomorrow &&
                    v.WorkTime > 0 &&
                    v.QuantityProduced > 0 &&
                    v.QuantityWhsUnit > 0)
                .Select(
                    v => new
                    {
                        v.EndDate!.Value.Year,
                        v.EndDate!.Value.Month,
                        Numerator = ((v.PlannedTime ?? 0m) * (v.QuantityProduced ?? 0m)),
                        Denominator = ((v.WorkTime ?? 0m) * (v.QuantityWhsUnit ?? 0m)),
                    })
                .ToListAsync(cancellationToken);

            var byMonth = rows
                .GroupBy(r => new { r.Year, r.Month })
                .ToDictionary(
                    g => g.Key,
                    g =>
                    {
                        var sumDen = g.Sum(x => x.Denominator);
                        // Summing before dividing weights positions by size. A numerator total of
                        // 90 over a denominator total of 100 gives 90.
                        return sumDen == 0 ? (decimal?)null : g.Sum(x => x.Numerator) * 100m / sumDen;
                    });

            var list = new List<ProductionEfficiencyMonthPoint>(months);
            for (var i = 0; i < months; i++)
            {
                var m = firstMonth.AddMonths(i);
                // The anonymous key matches the grouping key's property names and order. A month
                // with no rows leaves eff null.
                byMonth.TryGetValue(new { Year = m.Year, Month = m.Month }, out var eff);
                list.Add(
                    new ProductionEfficiencyMonthPoint
                    {
                        Month = $"{m.Year:D4}-{m.Month:D2}",
                        Efficiency = eff,
                    });
            }

            return new ProductionEfficiencyMonthlyDto { Months = list };
        }
    }
}
