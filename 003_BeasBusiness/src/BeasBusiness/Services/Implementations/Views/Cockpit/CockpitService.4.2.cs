/*
 * Builds a monthly OEE series. Closed work order positions ending between the first day of the
 * earliest month and the end of today are read from the view and reduced to year, month and two
 * weighted products. These are then summed per month in memory. The result holds every month of
 * the window in ascending order, with a null efficiency where a month has no usable rows.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;

namespace BeasBusiness.Services.Implementations.Views.Cockpit;

public partial class CockpitService : ICockpitRepository
{
    /// <summary>
    /// Calculates per-calendar-month OEE for the last <paramref name="months"/> months
    /// using end-of-day exclusive upper bounds for each month.
    /// </summary>
    public async Task<ProductionEfficiencyMonthlyDto> GetOeeByMonthAsync(
        int months,
        CancellationToken cancellationToken = default)
    {
        // Clamps the window to 1..60 months, so 0 becomes 1 and 100 becomes 60.
        if (months < 1) months = 1;
        if (months > 60) months = 60;

        var today = DateTime.Today;
        // Used as an exclusive upper bound, so positions ending at any time today are still
        // counted.
        var tomorrow = today.AddDays(1);
        // With months = 3 and today in May, firstMonth is March 1, giving March, April and May.
        var firstMonth = new DateTime(today.Year, today.Month, 1).AddMonths(-(months - 1));

        // Each month bucket is:
        //   [month_start, next_month_start)
        var monthRowsQ = beasContext.WorkOrderPositionsView
            .AsNoTracking()
            .Where(v =>
                v.PositionClosed == 1 &&
                v.EndDate != null &&
                v.EndDate >= firstMonth &&
                v.EndDate < tomorrow &&
                ((v.WorkTime ?? 0m) > 0m && (v.QuantityProduced ?? 0m) > 0m && (v.QuantityWhsUnit ?? 0m) > 0m))
            .Select(v => new
            {
                Year = v.EndDate!.Value.Year,
                Month = v.EndDate!.Value.Month,
                Numerator = ((v.PlannedTime ?? 0m) * (v.QuantityProduced ?? 0m)),
                Denominator = ((v.WorkTime ?? 0m) * (v.QuantityWhsUnit ?? 0m))
            });

        // Grouping and summing happen in memory after this query runs, not in the database.
        var monthRows = await monthRowsQ.ToListAsync(cancellationToken);

        var oeeByMonth = monthRows
            .GroupBy(r => new { r.Year, r.Month })
            .ToDictionary(
                g => new { g.Key.Year, g.Key.Month },
                g =>
                {
                    var den = g.Sum(x => x.Denominator);
                    if (den == 0m) return (decimal?)null;

                    // Percentage of summed planned time times produced quantity over summed work
                    // time times warehouse-unit quantity, e.g. 90 over 100 gives 90.
                    return g.Sum(x => x.Numerator) * 100m / den;
                });

        var resultMonths = new List<ProductionEfficiencyMonthPoint>(months);
        for (var i = 0; i < months; i++)
        {
            var d = firstMonth.AddMonths(i);
            var key = new { d.Year, d.Month };
            // A month with no rows leaves v null, so its point is still added with a null
            // Efficiency.
            oeeByMonth.TryGetValue(key, out var v);

            resultMonths.Add(new ProductionEfficiencyMonthPoint
            {
                Month = $"{d.Year:D4}-{d.Month:D2}",
                Efficiency = v
            });
        }

        return new ProductionEfficiencyMonthlyDto
        {
            Months = resultMonths
        };
    }
}
