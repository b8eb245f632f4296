/*
 * Builds one page of the work order status grid. Work order positions are joined to their headers
 * and, where one exists, the sales order they came from. The query is then narrowed by fixed
 * filters, risk tag filters and the key-based filters in the grid map, counted, sorted and paged.
 * Each row is projected to a DTO with a computed status, and operation progress and derived fields
 * are filled in memory. The same map drives both filtering and sorting.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Others.Shared;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.WoStatus
{
    public partial class WoStatusService : IWoStatusRepository
    {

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
                .Text("workOrder", x => x.Pos.DocEntry.ToString() + "/" + x.Pos.LineNumber.ToString(), (Expression<Func<GridRow, int>>)(x => x.Pos.DocEntry));




        /// <summary>
        /// The "woStatus" filter: rows whose status (see <see cref="WoStatusExpression"/>) equals the
        /// given number, or differs from it when excluded. A value that is not a number filters nothing.
        /// </summary>
        private static Expression<Func<GridRow, bool>> ApplyStatus(string value, string? value2, string strategy, bool exclude, BeasDbContext ctx)
        {
            // A null, blank or non-numeric value gives an always-true predicate, so the filter is
            // ignored. value2 and strategy are not used.
            if (!int.TryParse(value?.Trim(), out var wanted))
                return x => true;
            var status = WoStatusExpression(ctx);
            // The comparison is built on the status lambda's own body, so status 2 with exclude
            // set becomes NOT(status == 2).
            var equal = Expression.Equal(status.Body, Expression.Constant(wanted));
            // The lambda reuses the status expression's parameter, because its body refers to that
            // exact parameter object. A fresh parameter would leave the body unbound.
            return Expression.Lambda<Func<GridRow, bool>>(exclude ? Expression.Not(equal) : equal, status.Parameters[0]);
        }

        // =========================================================
        // LOAD GRID
        // =========================================================

        public async Task<BeasResults<WoStatusGridRowDto>> LoadWoStatusGridAsync(
            WoStatusGridQuery query,
            CancellationToken cancellationToken)
        {
            // A position belongs to the sales order it was created from (base type "K"); positions
            // without one keep So null.
            var q = from pos in _beasContext.WorkOrdersPositions.AsNoTracking()
                    join header in _beasContext.WorkOrders.AsNoTracking() on pos.DocEntry equals header.DocEntry
                    join so in _beasContext.SalesOrders.AsNoTracking()
                        on new { Type = pos.BaseType, Entry = pos.BaseEntry } equals new { Type = (string?)"K", Entry = (int?)so.DocEntry } into sos
                    from so in sos.DefaultIfEmpty()
                    select new GridRow { Pos = pos, Header = header, So = so };

            // Fixed query filters come first, then risk tags, then the grid map's key filters.
            // Together they narrow the same query before counting.
            q = ApplyStaticFilters(q, query);
            q = ApplyRiskTagsFilter(q, query.Filter);
            q = BuildFilter(q, query.Filter, _gridMap);
            // The count runs after all filters but before paging, so TotalCount is every matching
            // row, not just this page.
            var total = await q.CountAsync(cancellationToken);

            // With no requested order, rows sort by work order and line, so paging is never applied
            // to an unsorted query.
            var sorted = query.Sort is { Count: > 0 }
                ? BuildSort(q, query.Sort, _gridMap)
                : q.OrderBy(x => x.Pos.DocEntry).ThenBy(x => x.Pos.LineNumber);
            // Page is 1-based, so page 3 with MaxToShow 50 skips 100 rows. AsExpandable lets
            // LinqKit inline status.Invoke into the SQL projection, so the status is computed by
            // the database.
            var status = WoStatusExpression(_beasContext);
            var rows = await sorted
                .Skip((query.Page - 1) * query.MaxToShow)
                .Take(query.MaxToShow)
                .AsExpandable()
                .Select(x => new WoStatusGridRowDto
                {
                    WoId = x.Pos.DocEntry,
                    WoPosId = x.Pos.LineNumber,
                    SoNumber = x.So == null ? 0 : x.So.DocNum ?? 0,
                    SalesOrderLine = x.Pos.SalesOrderLine,
                    ItemCode = x.Pos.ItemCode,
                    ItemName = x.Pos.ItemName,
                    CardCode = x.So == null ? null : x.So.CardCode,
                    CardName = x.So == null ? null : x.So.CardName,
                    QuantityPlanned = x.Pos.QuantityPlanned ?? 0,
                    QuantityMade = x.Pos.QuantityMade ?? 0,
                    Uom = x.Pos.UnitOfMeasureCode,
                    PlanStartDate = x.Pos.StartDate,
                    SoDeliveryDate = x.So == null ? null : x.So.DocDueDate,
                    WoDeliveryDate = x.Pos.DeliveryDate,
                    WoStatus = status.Invoke(x),
                    IsClosed = x.Pos.Closed ? 1 : 0,
                    IsBlocked = x.Header.Locked ? 1 : 0
                })
                .ToListAsync(cancellationToken);

            // This runs only on the materialized page, so at most MaxToShow rows are touched.
            // Progress is filled before the derived fields are computed.
            await PopulateGridOperationProgress(rows, cancellationToken);
            ComputeGridDerivedFields(rows);
            // Page and PageSize echo the request unchanged, and TotalCount comes from the
            // pre-paging count.
            return new BeasResults<WoStatusGridRowDto>
            {
                Results = rows,
                TotalCount = total,
                Page = query.Page,
                PageSize = query.MaxToShow
            };
        }
    }
}
