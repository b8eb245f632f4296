/*
 * Builds deferred EF Core queries that split one scenario's detail flows into supply and two kinds
 * of demand. Each query starts from DetailFlowsQuery(scenarioId) and returns an IQueryable, so
 * nothing runs until a caller enumerates it. Supply is handed to TotalsByKey for aggregation. The
 * two demand queries group rows themselves and report first position, line count and summed
 * outflow.
 */
using System.Linq;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;


namespace BeasBusiness.Services.Implementations.Views.MrpDashboard
{
    public partial class MrpDashboardService : IMrpDashboardRepository
    {
        /// <summary>
        /// Supply per flow type. Each flow with positive inflow becomes a KeyedQuantity keyed by
        /// its FlowType, with the inflow as its quantity, and TotalsByKey totals these. A flow with
        /// zero or negative inflow is dropped, so a pure outflow never counts as supply.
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
        /// Sales-driven demand (type "A", or "S" from a sales order or invoice) per customer, item
        /// and version: the customer of a sales order line, else only the name the line carries.
        /// </summary>
        internal IQueryable<CustomerDemandTotals> CustomerDemandTotalsQuery(int scenarioId)
            => DetailFlowsQuery(scenarioId)
                .Where(f => f.Outflow > 0
                            && (f.FlowType == "A"
                                || (f.FlowType == "S" && (f.TableRef == "ORDR" || f.TableRef == "OINV"))))
                .Select(f => new
                {
                    Flow = f,
                    CardCode = f.TableRef == "ORDR"
                        ? beasContext.SalesOrders.Where(o => o.DocEntry == f.DocEntry).Select(o => o.CardCode).FirstOrDefault()
                        : null
                })
                .GroupBy(x => new { x.CardCode, Name = x.Flow.Name ?? "", x.Flow.ItemCode, x.Flow.ItemVersion })
                .Select(g => new CustomerDemandTotals
                {
                    CardCode = g.Key.CardCode,
                    Name = g.Key.Name,
                    ItemCode = g.Key.ItemCode,
                    ItemVersion = g.Key.ItemVersion,
                    FirstPosition = g.Min(x => x.Flow.Position),
                    Lines = g.Count(),
                    Quantity = g.Sum(x => x.Flow.Outflow),
                    LargestLine = g.Max(x => x.Flow.Outflow),
                });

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
