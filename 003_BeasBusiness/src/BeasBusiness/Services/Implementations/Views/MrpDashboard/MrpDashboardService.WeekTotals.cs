/*
 * Builds a database query that totals one scenario's MRP result rows, restricted to rows with
 * DirectItem equal to 1, across 18 week columns, and counts for each week how many of those rows
 * have a positive value. The query is deferred, so nothing runs until the caller enumerates it.
 */
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Models.Views;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace BeasBusiness.Services.Implementations.Views.MrpDashboard;

public partial class MrpDashboardService : IMrpDashboardRepository
{
    /// <summary>
    /// Grouping by the already-filtered ScenarioId yields at most one row of totals. If no row
    /// matches, the query returns no element at all rather than a row of zeros, so callers must
    /// handle an empty result.
    /// </summary>
    internal IQueryable<WeekTotals> WeekTotalsQuery(int scenarioId)
    {
        // Null week values add as 0 in the sums. They are left out of the counts, along with zero
        // and negative values. For example, Week1 values of 5, null and -2 give Week1 = 3 and
        // Week1Items = 1.
        return beasContext.MrpResults
            .AsNoTracking()
            .Where(r => r.ScenarioId == scenarioId && r.DirectItem == 1)
            .GroupBy(r => r.ScenarioId)
            .Select(g => new WeekTotals
            {
                Week1  = g.Sum(r => r.Week1  ?? 0m),
                Week2  = g.Sum(r => r.Week2  ?? 0m),
                Week3  = g.Sum(r => r.Week3  ?? 0m),
                Week4  = g.Sum(r => r.Week4  ?? 0m),
                Week5  = g.Sum(r => r.Week5  ?? 0m),
                Week6  = g.Sum(r => r.Week6  ?? 0m),
                Week7  = g.Sum(r => r.Week7  ?? 0m),
                Week8  = g.Sum(r => r.Week8  ?? 0m),
                Week9  = g.Sum(r => r.Week9  ?? 0m),
                Week10 = g.Sum(r => r.Week10 ?? 0m),
                Week11 = g.Sum(r => r.Week11 ?? 0m),
                Week12 = g.Sum(r => r.Week12 ?? 0m),
                Week13 = g.Sum(r => r.Week13 ?? 0m),
                Week14 = g.Sum(r => r.Week14 ?? 0m),
                Week15 = g.Sum(r => r.Week15 ?? 0m),
                Week16 = g.Sum(r => r.Week16 ?? 0m),
                Week17 = g.Sum(r => r.Week17 ?? 0m),
                Week18 = g.Sum(r => r.Week18 ?? 0m),

                Week1Items  = g.Count(r => r.Week1  > 0),
                Week2Items  = g.Count(r => r.Week2  > 0),
                Week3Items  = g.Count(r => r.Week3  > 0),
                Week4Items  = g.Count(r => r.Week4  > 0),
                Week5Items  = g.Count(r => r.Week5  > 0),
                Week6Items  = g.Count(r => r.Week6  > 0),
                Week7Items  = g.Count(r => r.Week7  > 0),
                Week8Items  = g.Count(r => r.Week8  > 0),
                Week9Items  = g.Count(r => r.Week9  > 0),
                Week10Items = g.Count(r => r.Week10 > 0),
                Week11Items = g.Count(r => r.Week11 > 0),
                Week12Items = g.Count(r => r.Week12 > 0),
                Week13Items = g.Count(r => r.Week13 > 0),
                Week14Items = g.Count(r => r.Week14 > 0),
                Week15Items = g.Count(r => r.Week15 > 0),
                Week16Items = g.Count(r => r.Week16 > 0),
                Week17Items = g.Count(r => r.Week17 > 0),
                Week18Items = g.Count(r => r.Week18 > 0),
            });
    }
}
