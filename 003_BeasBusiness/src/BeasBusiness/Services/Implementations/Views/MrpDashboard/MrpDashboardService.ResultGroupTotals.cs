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
                FirstItemCode = g.Min(f => f.State != 0 ? f.ItemCode : null),
                Rows = g.Count(),
                Planned = g.Count(f => f.State != 0),
                Healthy = g.Count(f => f.State == 1),
                Shortage = g.Count(f => f.State == 2),
                BelowMinimum = g.Count(f => f.State == 3),
                OverMaximum = g.Count(f => f.State == 4),
                HealthyQuantity = g.Sum(f => f.State == 1 ? f.Deviation : 0),
                ShortageQuantity = g.Sum(f => f.State == 2 ? f.Deviation : 0),
                BelowMinimumQuantity = g.Sum(f => f.State == 3 ? f.Deviation : 0),
                OverMaximumQuantity = g.Sum(f => f.State == 4 ? f.Deviation : 0),
                // Each state card is valued by its deviation times unit price.
                HealthyValue = g.Sum(f => f.State == 1 ? f.Deviation * f.UnitPrice : 0),
                ShortageValue = g.Sum(f => f.State == 2 ? f.Deviation * f.UnitPrice : 0),
                BelowMinimumValue = g.Sum(f => f.State == 3 ? f.Deviation * f.UnitPrice : 0),
                OverMaximumValue = g.Sum(f => f.State == 4 ? f.Deviation * f.UnitPrice : 0),
                OnHand = g.Sum(f => f.State != 0 ? f.OnHand : 0),
                StockValue = g.Sum(f => f.State != 0 ? f.OnHand * f.UnitPrice : 0),
                Reservation = g.Sum(f => f.State != 0 ? f.Reservation : 0),
                PurchaseInflow = g.Sum(f => f.State != 0 ? f.PurchaseInflow : 0),
                ProductionInflow = g.Sum(f => f.State != 0 ? f.ProductionInflow : 0),
                ProductionOutflow = g.Sum(f => f.State != 0 ? f.ProductionOutflow : 0),
                SalesDemand = g.Sum(f => f.State != 0 ? f.SalesDemand : 0),
                Balance = g.Sum(f => f.State != 0 ? f.Balance : 0),
                ShortageToMake = g.Count(f => f.State == 2 && f.ProcurementMethod == "M"),
                ShortageLeadTime = g.Sum(f => f.State == 2 ? f.LeadTime : 0),
                MaxShortageLeadTime = g.Max(f => f.State == 2 ? (int?)f.LeadTime : null)
            }).OrderBy(t => t.FirstItemCode);
    }
}
