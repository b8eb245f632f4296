using System.Linq;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;


namespace BeasBusiness.Services.Implementations.Views.MrpDashboard
{
    public partial class MrpDashboardService : IMrpDashboardRepository
    {
        /// <summary>
        /// Supply totals per flow type, item and version for one scenario. Only rows with positive
        /// inflow count, so pure outflow rows never add a zero entry. Grouping and summing happen
        /// in TotalsByKey.
        /// </summary>
        internal IQueryable<DetailTotals> SupplySourceTotalsQuery(int scenarioId)
            => TotalsByKey(DetailFlowsQuery(scenarioId)
                .Where(f => f.Inflow > 0)
                .Select(f => new KeyedQuantity
                {
                    Key = f.FlowType,
                    ItemCode = f.ItemCode,
                    ItemVersion = f.ItemVersion,
                    Position = f.Position,
                    Quantity = f.Inflow,
                }));


        /// <summary>
        /// Open demand per order line, item and version. TableRef is null-coalesced and trimmed
        /// before comparing, so null or padded values still match; FirstPosition is the lowest
        /// Position in each group and breaks ties in the sort.
        /// </summary>
        internal IQueryable<WorkOrderDemandTotals> WorkOrderDemandTotalsQuery(int scenarioId)
            => DetailFlowsQuery(scenarioId)
                .Where(f => f.Outflow > 0
                            && f.WorkOrder > 0
                            && f.WorkOrderPosition > 0
                            && f.FlowType == "S"
                            && ((f.TableRef ?? "").Trim() == "BEAS_FTSTL"))
                .GroupBy(f => new { f.WorkOrder, f.WorkOrderPosition, f.ItemCode, f.ItemVersion })
                .Select(g => new WorkOrderDemandTotals
                {
                    WorkOrder = g.Key.WorkOrder,
                    WorkOrderPosition = g.Key.WorkOrderPosition,
                    ItemCode = g.Key.ItemCode,
                    ItemVersion = g.Key.ItemVersion,
                    FirstPosition = g.Min(f => f.Position),
                    Lines = g.Count(),
                    Quantity = g.Sum(f => f.Outflow),
                })
                .OrderBy(t => t.ItemCode)
                .ThenBy(t => t.ItemVersion)
                .ThenBy(t => t.FirstPosition);
    }
}
