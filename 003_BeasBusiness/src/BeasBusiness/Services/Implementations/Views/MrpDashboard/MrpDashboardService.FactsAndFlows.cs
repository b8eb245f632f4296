using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.MrpDashboard
{
    public partial class MrpDashboardService : IMrpDashboardRepository
    {
        // ─── Result facts (MrpResult: per-item balance/stock at scenario) ─────
        private IQueryable<ResultFact> ResultFactsQuery(int scenarioId)
            => ResultRowsQuery(scenarioId).Select(r => new ResultFact
        {
            ItemCode = r.ItemCode,
            GroupCode = r.GroupCode,
            ProcurementMethod = r.ProcurementMethod,
            // "Unnecessary": recommend code 1 and no balance discrepancy.
            State = r.DirectItem != 1 ? NotPlannedState
                  : r.Balance < 0 ? ShortageState
                  : (r.MinLevel > 0 && r.Balance < r.MinLevel) ? BelowMinimumState
                  : (r.MaxLevel > 0 && r.Balance > r.MaxLevel) ? OverMaximumState : HealthyState,
            Deviation = r.Balance < 0 ? -r.Balance
                      : (r.MinLevel > 0 && r.Balance < r.MinLevel) ? r.MinLevel - r.Balance
                      : (r.MaxLevel > 0 && r.Balance > r.MaxLevel) ? r.Balance - r.MaxLevel
                      : r.Balance,
            UnitPrice = r.Price > 0 ? (r.Price ?? 0) : (r.AvgPrice ?? 0),
            LeadTime = r.LeadTime ?? r.ItemLeadTime ?? 0,
            OnHand = r.OnHand,
            Reservation = r.Reservation,
            PurchaseInflow = r.PurchaseInflow,
            ProductionInflow = r.ProductionInflow,
            ProductionOutflow = r.ProductionOutflow,
            SalesDemand = r.SalesDemand,
            Balance = r.Balance,
        });

        // ─── Detail flow ticks: the scenario's detail rows reduced to the
        //     flow columns + a normalized inflow/outflow ─────────────────────
        private IQueryable<DetailFlow> DetailFlowsQuery(int scenarioId)
            => beasContext.MrpDetails.AsNoTracking()
                .Where(d => d.ScenarioId == scenarioId)
                .Select(d => new DetailFlow
                {
                    FlowType = d.Art,
                    TableRef = d.TableRef,
                    Name = d.Name,
                    Info = d.Info,
                    ItemCode = d.ItemCode,
                    ItemVersion = d.Version,
                    Position = d.Position,
                    Date = d.Date,
                    Approved = d.Approved,
                    Inflow = (d.PurchaseInflow ?? 0) + (d.ProductionInflow ?? 0),
                    Outflow = (d.ProductionOutflow ?? 0) + (d.SalesDemand ?? 0),
                    WorkOrder = d.WorkOrder ?? 0,
                    WorkOrderPosition = d.WorkOrderPosition ?? 0,
                    DocEntry = d.DocEntry,
                });
    }
}
