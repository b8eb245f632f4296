using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Views.MrpDashboard
{
    public partial class MrpDashboardService : IMrpDashboardRepository
    {
        // Per-group totals of the result facts, ordered by the first planned item code.
        internal IQueryable<ResultGroupTotals> ResultGroupTotalsQuery(int scenarioId)
            => ResultFactsQuery(scenarioId).GroupBy(f => f.GroupCode).Select(g => new ResultGroupTotals {
                GroupCode = g.Key,
                FirstItemCode = g.Min(f => f.State != NotPlannedState ? f.ItemCode : null),
                Rows = g.Count(),
                Planned = g.Count(f => f.State != NotPlannedState),
                Healthy = g.Count(f => f.State == HealthyState),
                Shortage = g.Count(f => f.State == ShortageState),
                BelowMinimum = g.Count(f => f.State == BelowMinimumState),
                OverMaximum = g.Count(f => f.State == OverMaximumState),
                HealthyQuantity = g.Sum(f => f.State == HealthyState ? f.Deviation : 0),
                ShortageQuantity = g.Sum(f => f.State == ShortageState ? f.Deviation : 0),
                BelowMinimumQuantity = g.Sum(f => f.State == BelowMinimumState ? f.Deviation : 0),
                OverMaximumQuantity = g.Sum(f => f.State == OverMaximumState ? f.Deviation : 0),
                // Each state card is valued by its deviation times unit price.
                HealthyValue = g.Sum(f => f.State == HealthyState ? f.Deviation * f.UnitPrice : 0),
                ShortageValue = g.Sum(f => f.State == ShortageState ? f.Deviation * f.UnitPrice : 0),
                BelowMinimumValue = g.Sum(f => f.State == BelowMinimumState ? f.Deviation * f.UnitPrice : 0),
                OverMaximumValue = g.Sum(f => f.State == OverMaximumState ? f.Deviation * f.UnitPrice : 0),
                OnHand = g.Sum(f => f.State != NotPlannedState ? f.OnHand : 0),
                StockValue = g.Sum(f => f.State != NotPlannedState ? f.OnHand * f.UnitPrice : 0),
                Reservation = g.Sum(f => f.State != NotPlannedState ? f.Reservation : 0),
                PurchaseInflow = g.Sum(f => f.State != NotPlannedState ? f.PurchaseInflow : 0),
                ProductionInflow = g.Sum(f => f.State != NotPlannedState ? f.ProductionInflow : 0),
                ProductionOutflow = g.Sum(f => f.State != NotPlannedState ? f.ProductionOutflow : 0),
                SalesDemand = g.Sum(f => f.State != NotPlannedState ? f.SalesDemand : 0),
                Balance = g.Sum(f => f.State != NotPlannedState ? f.Balance : 0),
                ShortageToMake = g.Count(f => f.State == ShortageState && f.ProcurementMethod == MakeProcurement),
                ShortageLeadTime = g.Sum(f => f.State == ShortageState ? f.LeadTime : 0),
                MaxShortageLeadTime = g.Max(f => f.State == ShortageState ? (int?)f.LeadTime : null)
            }).OrderBy(t => t.FirstItemCode);
    }
}
