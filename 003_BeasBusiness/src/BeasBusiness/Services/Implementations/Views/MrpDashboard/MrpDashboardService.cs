/*
 * Builds, but does not run, a read-only query that turns the MRP result rows of one scenario into
 * ResultRow objects for the dashboard. Each result row is left-joined to the Items table on item
 * code, so results with no matching item still appear, with their item fields null. Nullable
 * quantities and the eighteen week buckets become 0, while price, currency, card code, dates, lead
 * time and priority keep their nulls. Callers can add filters, sorting or paging before running
 * it, and the database does all of that work.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Services.Repositories.Views;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Sap.Data.Hana;

namespace BeasBusiness.Services.Implementations.Views.MrpDashboard;

public partial class MrpDashboardService : IMrpDashboardRepository
{
    /// <summary>
    /// The GroupJoin followed by SelectMany over DefaultIfEmpty is the left outer join form that EF
    /// Core turns into SQL. Only the result side of the key is trimmed, so a result code "A100 "
    /// matches item "A100", but the output ItemCode stays "A100 ". If several items share one code,
    /// the result row comes back once per item.
    /// </summary>
    internal IQueryable<ResultRow> ResultRowsQuery(int scenarioId)
    {
        // AsNoTracking keeps these rows out of the change tracker, and filtering by scenario here
        // narrows the result side before the join.
        var results = beasContext.MrpResults
            .AsNoTracking()
            .Where(r => r.ScenarioId == scenarioId);

        // Items tablosu join
        return results
            .GroupJoin(
                beasContext.Items.AsNoTracking(),
                r => r.ItemCode.Trim(),
                i => i.ItemCode,
                (r, items) => new { r, items })
            .SelectMany(
                x => x.items.DefaultIfEmpty(),
                (x, item) => new ResultRow
                {
                    ItemCode = x.r.ItemCode,
                    ItemVersion = x.r.ItemVersion,
                    DirectItem = x.r.DirectItem,

                    OnHand = x.r.OnHand ?? 0,
                    Balance = x.r.Balance ?? 0,
                    MinLevel = x.r.MinLevel ?? 0,
                    MaxLevel = x.r.MaxLevel ?? 0,
                    Reservation = x.r.Reservation ?? 0,
                    PurchaseInflow = x.r.PurchaseInflow ?? 0,
                    ProductionInflow = x.r.ProductionInflow ?? 0,
                    ProductionOutflow = x.r.ProductionOutflow ?? 0,
                    SalesDemand = x.r.SalesDemand ?? 0,
                    OrderQuantity = x.r.OrderQuantity ?? 0,

                    Price = x.r.Price,
                    Currency = x.r.Currency,
                    CardCode = x.r.CardCode,
                    LeadTime = x.r.LeadTime,
                    DeliveryDate = x.r.DeliveryDate,
                    RequirementDate = x.r.RequirementDate,
                    FirstDemand = x.r.FirstDemand,
                    Priority = x.r.Priority,

                    Week1 = x.r.Week1 ?? 0,
                    Week2 = x.r.Week2 ?? 0,
                    Week3 = x.r.Week3 ?? 0,
                    Week4 = x.r.Week4 ?? 0,
                    Week5 = x.r.Week5 ?? 0,
                    Week6 = x.r.Week6 ?? 0,
                    Week7 = x.r.Week7 ?? 0,
                    Week8 = x.r.Week8 ?? 0,
                    Week9 = x.r.Week9 ?? 0,
                    Week10 = x.r.Week10 ?? 0,
                    Week11 = x.r.Week11 ?? 0,
                    Week12 = x.r.Week12 ?? 0,
                    Week13 = x.r.Week13 ?? 0,
                    Week14 = x.r.Week14 ?? 0,
                    Week15 = x.r.Week15 ?? 0,
                    Week16 = x.r.Week16 ?? 0,
                    Week17 = x.r.Week17 ?? 0,
                    Week18 = x.r.Week18 ?? 0,

                    ItemName = item != null ? item.ItemName : null,
                    GroupCode = item != null ? item.ItemsGroupCode : null,
                    ProcurementMethod = item != null ? item.ProcurementMethod : null,
                    AvgPrice = item != null ? item.AvgPrice : null,
                    Uom = item != null ? item.InventoryUoMCode : null,
                    ItemLeadTime = item != null ? item.LeadTime : null
                });
    }

}
