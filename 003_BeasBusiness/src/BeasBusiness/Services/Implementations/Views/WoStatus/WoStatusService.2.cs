/*
 * Loads one page of work-order positions for a status grid, each left-joined to its planned
 * production record and sales order. BuildGridMap ties grid column keys to expressions over the
 * joined row. LoadWoStatusGridAsync merges that map with the default map to turn the query's
 * filters into a predicate, then loads with paging, sorting and search. Each loaded row is mapped
 * to a DTO whose status comes from that position's operations.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Base;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.WoStatus
{
    public partial class WoStatusService : IWoStatusRepository
    {
        /// <summary>
        /// The column kind (text, number, date, bool) sets how a filter value is compared; the
        /// context is passed in because woStatus filtering needs it.
        /// </summary>
        static ExpressionFilterMap<GridRow> BuildGridMap(BeasDbContext ctx)
        {
            // Built once, then used to sort the woStatus column.
            var woStatusExpr = WoStatusExpression(ctx);

            // So is null when no plan or sales order matched, so those columns yield null, cast to
            // nullable so both branches share a type. workOrder filters on "DocEntry/LineNumber"
            // text, so 12 and 3 give "12/3", with DocEntry passed as its second expression.
            return new ExpressionFilterMap<GridRow>()
                .Text("itemCode",          x => x.Pos.ItemCode)
                .Text("itemName",          x => x.Pos.ItemName)
                .Text("cardCode",          x => x.So != null ? x.So.CardCode : null)
                .Text("cardName",          x => x.So != null ? x.So.CardName : null)
                .Number("soNumber",        x => x.So != null ? (System.Nullable<decimal>)x.So.DocNum : null)
                .Number("salesOrderLine",  x => x.Pos.SalesOrderLine)
                .Number("quantityPlanned", x => x.Pos.QuantityPlanned)
                .Number("quantityMade",    x => x.Pos.QuantityMade)
                .Date("planStartDate",     x => x.Pos.StartDate)
                .Date("soDeliveryDate",    x => x.So != null ? (System.Nullable<System.DateTime>)x.So.DocDueDate : null)
                .Date("woDeliveryDate",    x => x.Pos.DeliveryDate)
                .Bool("isClosed",          x => x.Pos.Closed)
                .Custom("woStatus", (c, f, v, neg) => ApplyStatus(c, f, v, neg, ctx), woStatusExpr)
                .Text("workOrder", x => x.Pos.DocEntry.ToString() + "/" + x.Pos.LineNumber.ToString(), x => x.Pos.DocEntry);
        }

        public async Task<BeasResults<WoStatusGridRowDto>> LoadWoStatusGridAsync(
            WoStatusGridQuery query,
            CancellationToken cancellationToken)
        {
            // Closed positions are kept only if IncludeClosed; both joins are left joins, so a
            // position without plan or order still appears with So null.
            var baseQuery = from woPos in _context.WorkOrderPositionsDb where query.IncludeClosed || !woPos.Closed join p in _context.GetTable(PlannedProductionType.DatabaseName, PlannedProductionType.TableName) on woPos.ProductionOrderPlanNo equals p.Identifier into pp from p in pp.DefaultIfEmpty() join so in _context.SalesOrdersDb on p.BaseReference equals so.DocNum into ss from so in ss.DefaultIfEmpty() select new GridRow { Pos = woPos, So = so };
            // Null Filters count as an empty list; Combinator decides how several filters join.
            var filter = new GridFilterBuilder<GridRow>().WithFilters(FilterSetting.DefaultMap<GridRow>().Merge(BuildGridMap(_context))).Build(query.Filters ?? [], query.Combinator);
            // Without a requested sort, rows sort ascending by the "DocEntry_LineNum" key.
            var baseResult = await new GridLoadOptions(query.Skip, query.Sort ?? new GridSortOptions("DocEntry_LineNum", desc: false), query.Search, null, filter).LoadSafeAsync(baseQuery, cancellationToken);
            // Each row runs its own operations query on DocEntry and LineNumber, skipping null
            // operations; StartDate takes the order's DocDueDate.
            return new BeasResults<WoStatusGridRowDto>(baseResult.data.Select(r => new WoStatusGridRowDto { DocEntry = r.Pos.DocEntry, LineNumber = r.Pos.LineNumber, SequenceNumber = r.Pos.SequenceNumber, SalesOrderDocEntry = r.So?.DocEntry, ItemCode = r.Pos.ItemCode, ItemName = r.Pos.ItemName, CardCode = r.So?.CardCode, CardName = r.So?.CardName, SoNumber = r.So?.DocNum, SalesOrderLine = r.Pos.SalesOrderLine, QuantityPlanned = r.Pos.QuantityPlanned, QuantityMade = r.Pos.QuantityMade, PlanStartDate = r.Pos.StartDate, StartDate = r.So?.DocDueDate, ScrapQuantity = r.Pos.SctQuantity, ScrapReason = r.Pos.SctReason, IsClosed = r.Pos.Closed, DeliveryDate = r.Pos.DeliveryDate, WoStatus = GridRow.EvalWoStatus(r, [.. (from oo in _context.PlannedProductionOrderOperationsDb where oo.DocEntry == r.Pos.DocEntry && oo.LineNumber == r.Pos.LineNumber && oo.Operation != null select oo.Operation.AssignedForScrapOrMilestone)]) }).ToList(), baseResult.totalCount);
        }
    }
}
