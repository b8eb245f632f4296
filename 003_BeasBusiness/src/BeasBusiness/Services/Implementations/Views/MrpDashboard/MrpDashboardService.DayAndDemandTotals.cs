/*
 * Builds two deferred queries over a scenario's detail flows from DetailFlowsQuery: per-date
 * metrics grouped by date, and demand totals keyed by flow type. Both stay IQueryable, so the
 * filtering and grouping run server-side when enumerated.
 */
using System.Linq;
using BeasBusiness.Services.Repositories.Views;

namespace BeasBusiness.Services.Implementations.Views.MrpDashboard;

public partial class MrpDashboardService : IMrpDashboardRepository
{
    // One grouped query yields every per-day metric the dashboard needs: each scalar is a
    // conditional count/sum inside the same server-side grouping, so the metrics always
    // derive from the identical row set.
    internal IQueryable<DetailDayTotals> DetailDayTotalsQuery(int scenarioId) =>
        DetailFlowsQuery(scenarioId)
            .GroupBy(f => f.Date)
            .Select(g => new DetailDayTotals
            {
                Date = g.Key,
                Lines = g.Count(),
                ApprovedLines = g.Count(f => f.Approved == "J" || f.Approved == "Y"),
                Inflow = g.Sum(f => f.Inflow),
                Outflow = g.Sum(f => f.Outflow),
                SupplyLines = g.Count(f => f.Inflow > 0),
                SupplyInflow = g.Sum(f => f.Inflow > 0 ? f.Inflow : 0),
                DemandLines = g.Count(f => f.Outflow > 0),
                FlowLines = g.Count(f => f.Inflow > 0 || f.Outflow > 0),
                FlowInflow = g.Sum(f => f.Inflow > 0 || f.Outflow > 0 ? f.Inflow : 0),
                FlowOutflow = g.Sum(f => f.Inflow > 0 || f.Outflow > 0 ? f.Outflow : 0)
            });

    /// <summary>
    /// Demand totals per flow type for one scenario; pure supply rows never contribute because only
    /// positive outflow is selected.
    /// </summary>
    internal IQueryable<DetailTotals> DemandSourceTotalsQuery(int scenarioId)
    {
        // A row with inflow 5 and outflow 0 is dropped, while one with outflow 3 becomes quantity
        // 3 under its flow type, keeping item code, version and position.
        var demand = DetailFlowsQuery(scenarioId)
            .Where(f => f.Outflow > 0)
            .Select(f => new KeyedQuantity
            {
                Key = f.FlowType,
                ItemCode = f.ItemCode,
                ItemVersion = f.ItemVersion,
                Position = f.Position,
                Quantity = f.Outflow
            });
        // TotalsByKey turns the keyed demand quantities into the DetailTotals result.
        return TotalsByKey(demand);
    }
}
