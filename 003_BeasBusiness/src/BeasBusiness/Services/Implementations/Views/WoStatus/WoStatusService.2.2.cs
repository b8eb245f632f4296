using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Others.Shared;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.WoStatus
{
    public partial class WoStatusService : IWoStatusRepository
    {

        /// <summary>
        /// Builds the filter and sort map for the grid; each key is matched against a grid column
        /// name. Sales-order columns map to null when a position has no sales order, so those rows
        /// still take part in filtering. The "woStatus" entry needs the context to build its status
        /// expression, which is why the map is rebuilt for each call.
        /// </summary>
        private static ExpressionFilterMap<GridRow> BuildGridMap(BeasDbContext ctx) =>
            new ExpressionFilterMap<GridRow>()
                .Text("itemCode", x => x.Pos.ItemCode)
                .Text("itemName", x => x.Pos.ItemName)
                .Text("cardCode", x => x.So == null ? null : x.So.CardCode)
                .Text("cardName", x => x.So == null ? null : x.So.CardName)
                .Number("soNumber", x => x.So == null ? null : x.So.DocNum)
                .Number("salesOrderLine", x => x.Pos.SalesOrderLine)
                .Number("quantityPlanned", x => x.Pos.QuantityPlanned)
                .Number("quantityMade", x => x.Pos.QuantityMade)
                .Date("planStartDate", x => x.Pos.StartDate)
                .Date("soDeliveryDate", x => x.So == null ? null : x.So.DocDueDate)
                .Date("woDeliveryDate", x => x.Pos.DeliveryDate)
                .Bool("isClosed", x => x.Pos.Closed)
                .Custom("woStatus", (c, f, v, neg) => ApplyStatus(c, f, v, neg, ctx), WoStatusExpression(ctx))
                .Text("workOrder", x => x.Pos.DocEntry.ToString() + "/" + x.Pos.LineNumber.ToString(), x => x.Pos.DocEntry);




        // =========================================================
        // LOAD GRID
        // =========================================================

        public async Task<BeasResults<WoStatusGridRowDto>> LoadWoStatusGridAsync(
            WoStatusGridQuery query,
            CancellationToken cancellationToken)
        {
            try
            {
                // With no requested order, rows sort by DocDate descending, so paging is never
                // applied to an unsorted query.
                if (query.Order == null || query.Order.Count == 0)
                    query.Order = new List<OrderParam>
                {
                    new OrderParam { ColumnName = "DocDate", Dir = "desc" }
                };


                // Normalize must run before the filter lambda is built from query.Columns.
                GridQueryFilterParser.Normalize(query);
                BeasDbContext ctx = contextFactory.Create();
                var q = ctx.WoStatusGridRows.AsNoTracking();

                var map = BuildGridMap(ctx);
                var filter = map.BuildFilterLambda(query.Columns);
                if (filter != null) q = q.Where(filter);

                // When meta is false, Length becomes int.MaxValue, so Take returns every row from
                // Start onward.
                if (!query.meta) query.Length = int.MaxValue;
                var sorted = GridExpressionSorter.ApplySorting(q, query.Order, map);
                // The "workOrder" key filters on the "DocEntry/LineNumber" text but sorts on
                // DocEntry alone.
                var page = sorted.Skip(query.Start).Take(query.Length);
                var rows = await page.ToListAsync(cancellationToken);

                return new BeasResults<WoStatusGridRowDto>(null, rows.Select(ToDto).ToList());
            }
            catch (Exception)
            {

                throw;
            }
        }
    }
}
