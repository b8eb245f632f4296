/*
 * Reads production-order status data for grids and lookups through Entity Framework Core, with
 * every query untracked. BuildGridQuery is the shared core: it joins each production order with
 * its parent line and several optional lookups into flat GridRow records, narrows them by the
 * caller's column filters and customer code, and sorts them by DocEntry. GetAllByAsync counts that
 * query and returns one page of it. GetGridAsync loads all matching rows, adds their age in days,
 * then runs a second query that totals pallet counts per parent line. GetPickingListAsync is a
 * fixed preset of GetGridAsync, and GetSalesOrderLinesAsync is a separate lookup of one sales
 * order's lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.WoStatus;

public partial class WoStatusService : IWoStatusRepository
{
    // ------------------------------------------------------------------
    // GET BY
    // ------------------------------------------------------------------

    public Task<List<WoStatusGridRowDto>> GetPickingListAsync(CancellationToken cancellationToken = default)
    {
        // Preset for the picking list: the filter trio names the Checkby column, a not-equal
        // operator and the text "Completed". Status limits rows to orders whose status is
        // "Released". Results come from the unpaged grid, so they include NumOfDays and the
        // component pallet totals.
        return GetGridAsync(new WoStatusGridQuery
        {
            FilterColumn = WoStatusGridQuery.FilterCheckedOut,
            FilterOperator = TextFilterOperator.NotEqual,
            FilterText = "Completed",
            Status = "Released"
        }, cancellationToken);
    }

    /// <summary>
    /// Matches the order by its document number, not its DocEntry key, and lists its lines in
    /// LineNum order. An unknown number gives an empty list, not an error.
    /// </summary>
    public async Task<List<SalesOrderLineLookupDto>> GetSalesOrderLinesAsync(int soNumber, CancellationToken cancellationToken = default)
    {
        return await (
            from line in _beasContext.SalesOrderLines.AsNoTracking()
            join so in _beasContext.SalesOrders.AsNoTracking() on line.DocEntry equals so.DocEntry
            where so.DocNum == soNumber
            orderby line.LineNum
            select new SalesOrderLineLookupDto
            {
                LineNum = line.LineNum,
                ItemCode = line.ItemCode,
                ItemName = line.Dscription,
                Quantity = line.Quantity
            }).ToListAsync(cancellationToken);
    }

    public async Task<BeasResults<WoStatusGridRowDto>> GetAllByAsync(WoStatusGridQuery query, CancellationToken cancellationToken = default)
    {
        IQueryable<GridRow> gridQuery = BuildGridQuery(query);

        // The count runs on the filtered query before Skip and Take, so the total covers the whole
        // result and not just the page. This costs one extra database round trip.
        int totalCount = await gridQuery.CountAsync(cancellationToken);

        // Stable paging relies on the OrderBy(Row) that BuildGridQuery always adds last. For
        // example, Skip 40 with Take 20 returns the 41st to 60th rows in DocEntry order.
        List<GridRow> pageRows = await gridQuery
            .Skip(query.Skip)
            .Take(query.Take)
            .ToListAsync(cancellationToken);

        // Unlike GetGridAsync, this path leaves NumOfDays and the component pallet totals unset.
        List<WoStatusGridRowDto> data = pageRows.Select(row => row.ToDto()).ToList();

        BeasResults<WoStatusGridRowDto> result = new()
        {
            IsSucceed = true,
            Status = BeasStatus.Success,
            Data = data
        };
        result.SetTotalCount(totalCount);
        return result;
    }

    public async Task<List<WoStatusGridRowDto>> GetGridAsync(WoStatusGridQuery query, CancellationToken cancellationToken = default)
    {
        IQueryable<GridRow> gridQuery = BuildGridQuery(query);

        // No Skip or Take here, so every row that passes the filters is loaded into memory.
        List<GridRow> rootRows = await gridQuery.ToListAsync(cancellationToken);

        DateTime today = DateTime.Today;

        List<WoStatusGridRowDto> roots = rootRows.Select(root => root.ToDto()).ToList();
        // Counts whole days from the creation date and time to midnight today, truncated. A row
        // created yesterday at 14:00 gives 10 hours, so 0 days. One created three days ago at
        // 14:00 gives 2 days 10 hours, so 2.
        roots.ForEach(g => g.NumOfDays = (today - g.CreateDate).Days);

        // Fills ComponentItemPlt and ComponentScannedPlt on the given rows in place. Rows with no
        // matching component data keep whatever values ToDto gave them.
        async Task AddComponentDetailsAsync(List<WoStatusGridRowDto> parentRows)
        {
            List<int> woIds = parentRows.ConvertAll(p => p.Id);
            // The database query below narrows only by order id through woIds. This set of
            // (DocEntry, line) pairs then drops component rows for lines that are not shown in the
            // grid.
            HashSet<(int DocEntry, int LineNumber)> woPairSet = parentRows.Select(p => (p.DocEntry, p.LineNo))
                .ToHashSet();

            // Uses the same parent-line rule as the grid: line type 0 or line number 1. Item and
            // compPlt are left joins, so a line with neither still yields a row of zeros. The
            // later filter on compPlt keeps unmatched rows but drops joined rows whose ObjType is
            // not the literal "202".
            var allComponents = await (
                from wo in _beasContext.ProductionOrders.AsNoTracking()
                where woIds.Contains(wo.DocEntry)
                join prodLine in _beasContext.ProductionOrderLines.AsNoTracking()
                    on wo.DocEntry equals prodLine.DocEntry
                where prodLine.LineType == 0 || prodLine.LineNumber == 1
                join item in _beasContext.Items.AsNoTracking()
                    on prodLine.ItemCode equals item.ItemCode into itemGroup
                from item in itemGroup.DefaultIfEmpty()
                join compPlt in _beasContext.BeasOpwrCompPlts.AsNoTracking()
                    on new
                    {
                        // Type-0 lines look up compPlt by their own line number. Other lines look
                        // up compPlt rows whose LineNumber is 0 or null, since null is folded to 0
                        // on the compPlt side.
                        DocEntry = (int)wo.DocEntry,
                        LineNumber = prodLine.LineType == 0 ? prodLine.LineNumber : (short)0,
                        ItemCode = item == null ? null : item.ItemCode
                    }
                    equals new
                    {
                        compPlt.DocEntry,
                        LineNumber = compPlt.LineNumber ?? (short)0,
                        compPlt.ItemCode
                    } into compPltGroup
                from compPlt in compPltGroup.DefaultIfEmpty()
                where compPlt == null || compPlt.ObjType == "202"
                select new
                {
                    // The nullable casts turn a missing item or compPlt row into 0. Each compPlt
                    // match repeats its item's NumInBuy, so two matches with NumInBuy 5 and QrCnt
                    // 3 later sum to ItemPlt 10 and ScannedPlt 6.
                    DocEntry = wo.DocEntry,
                    LineNumber = prodLine.LineNumber,
                    ItemPlt = (int?)item.NumInBuy ?? 0,
                    ScannedPlt = (int?)compPlt.QrCnt ?? 0,
                    ExtraPlt = 0
                }).ToListAsync(cancellationToken: cancellationToken);

            var groupedComponents = allComponents
                .Where(r => woPairSet.Contains((r.DocEntry, r.LineNumber)))
                .GroupBy(r => (r.DocEntry, r.LineNumber))
                .ToList();

            foreach (var componentGroup in groupedComponents)
            {
                // Totals are summed across all joined rows of one order line.
                int itemPlt = componentGroup.Sum(r => r.ItemPlt);
                int scannedPlt = componentGroup.Sum(r => r.ScannedPlt);

                // Find stops at the first match, so if two grid rows share the same DocEntry and
                // line, only the first one receives the totals.
                WoStatusGridRowDto? parent = parentRows.Find(p => p.DocEntry == componentGroup.Key.DocEntry && p.LineNo == componentGroup.Key.LineNumber);
                if (parent is null)
                    continue;

                parent.ComponentItemPlt = itemPlt;
                parent.ComponentScannedPlt = scannedPlt;
            }
        }

        await AddComponentDetailsAsync(roots);
        return roots;
    }

    private IQueryable<GridRow> BuildGridQuery(WoStatusGridQuery query)
    {
        IQueryable<GridRow> q =
            from wo in _beasContext.ProductionOrders.AsNoTracking()
            where wo.Status == query.Status
            join line in _beasContext.ProductionOrderLines.AsNoTracking()
                on new
                {
                    wo.DocEntry,
                    Parent = wo.ProductionOrderLineNum ?? 1
                }
                equals new { line.DocEntry, Parent = line.LineNumber }
            where line.LineType == 0 || line.LineNumber == 1
            let deliveryDate = wo.CreateDate.ToDateTime(wo.CreateTime)
            join batch in _beasContext.OIBTs.AsNoTracking()
                on new
                {
                    // Optional batch match on order, line, item, warehouse and object type. Each
                    // matching batch produces its own grid row for the same order. Pallet is the
                    // inclusive range AllTo − AllFrom + 1, so batches 4 to 9 give 6, and 0 when no
                    // batch matches.
                    wo.DocEntry,
                    line.LineNumber,
                    line.ItemCode,
                    line.WarehouseCode,
                    wo.ObjType
                }
                equals new
                {
                    batch.DocEntry,
                    LineNumber = batch.LineID,
                    batch.ItemCode,
                    batch.WhsCode,
                    batch.ObjType
                } into batchGroup
            from batch in batchGroup.DefaultIfEmpty()
            join so in _beasContext.SalesOrders on wo.OriginNum equals so.DocNum into soGroup
            from so in soGroup.DefaultIfEmpty()
            join bp in _beasContext.Customers on so.CardCode equals bp.CardCode into bpGroup
            from bp in bpGroup.DefaultIfEmpty()
            join user in _beasContext.UserDetails on wo.UserSign equals user.UserId into userGroup
            from user in userGroup.DefaultIfEmpty()
            join item in _beasContext.Items.AsNoTracking()
                         on line.ItemCode equals item.ItemCode
                     into itemGroup
            from item in itemGroup.DefaultIfEmpty()
            join checkedUser in _beasContext.Users on wo.U_CheckedOut equals checkedUser.UserId into checkedUserGroup
            from checkedUser in checkedUserGroup.DefaultIfEmpty()
            join assignedUser in _beasContext.Users on wo.U_AssignedTo equals assignedUser.UserId into
                assignedUserGroup
            from assignedUser in assignedUserGroup.DefaultIfEmpty()
            join wgb in _beasContext.WgbViewSalesOrderHdrs on so.DocEntry equals wgb.DocEntry into wgbGroup
            from wgb in wgbGroup.DefaultIfEmpty()
            where wo.CreateDate < DateTime.Today
            select new GridRow
            {
                // Every join below the line join is a left join, so sales order, customer, users,
                // item and header may be absent. The ?? "" and null checks turn those gaps into
                // empty strings, and UserSign falls back to "No User Name". DeliveryDate and
                // CreateDate both hold the order's creation date and time.
                DocNum = so.DocNum,
                Row = wo.DocEntry,
                CardName = bp.CardName ?? "",
                CardCode = so == null ? "" : so.CardCode,
                DeliveryDate = deliveryDate,
                Pallet = batch == null ? 0 : batch.AllTo - batch.AllFrom + 1,
                Checkby = checkedUser.FirstName ?? "",
                Status = wo.Status,
                CompFinishDate = line.StockTaken ?? DateTime.Today,
                ItemNameAndCode = line.ItemCode + "-" + line.ItemDescription,
                ItemNameAndCode2 = item.UserText9,
                ProductionOrder = wo.Remark!.Contains("RCMWO") ? "" : wo.Remark,
                Qty = line.PlannedQty,
                UoM = line.Uom ?? "",
                BaseRef = string.IsNullOrEmpty(wo.Remark) ? wo.BaseRef : wo.Remark,
                CreateDate = wo.CreateDate.ToDateTime(wo.CreateTime),
                PoLineNo = line.LineNumber,
                FinishDate = wo.DueDate,
                Warehouse = wo.Warehouse,
                HeaderNo = wgb == null ? null : wgb.HeaderNo,
                OriginNumber = wo.OriginNum ?? 0,
                CustRef = so == null ? "" : so.NumAtCard,
                LgtNum = wo.U_BEAS_LGTNUM,
                UserSign = user.UserName ?? "No User Name",
                Production = wo.Remark!.Contains("RCMWO"),
                CertReq = wo.U_CERT_REQ ?? "",
                TypeWO = line.LineType == 0 ? LineType.WO : LineType.Normal,
                SaleLineNo = line.BaseLine,
                CompRef = wo.RlsRef,
                ContactPerson = so == null ? "" : so.ContactPersonCode,
                OperatorCheckedBy = wo.U_CheckedBy ?? "",
                OperatorSafetyShoes = wo.U_SafeShoes ?? "",
                OperatorApron = wo.U_Apron ?? "",
                OperatorHairnets = wo.U_HairNet ?? ""
            };

        // Filters are applied one after another in list order. A column name that is not listed
        // leaves the query unchanged. Some columns compare against derived text rather than the
        // raw field. ItemNameAndCode2 turns "_x000D_" into a carriage return first. Production
        // compares "Production" or an empty string. TypeWO compares the type description, plus
        // "/Production" when flagged.
        foreach (WoStatusFilter filter in query.Filters)
            q = filter.Column switch
            {
                WoStatusGridQuery.FilterDocEntry => WoStatusGridQuery.ApplyFilter(q, row => row.Row, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterCardName => WoStatusGridQuery.ApplyFilter(q, row => row.CardName, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterDeliveryDate => WoStatusGridQuery.ApplyFilter(q, row => row.DeliveryDate, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterPallet => WoStatusGridQuery.ApplyFilter(q, row => row.Pallet, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterCheckedOut => WoStatusGridQuery.ApplyFilter(q, row => row.Checkby, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterStatus => WoStatusGridQuery.ApplyFilter(q, row => row.Status, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterCompFinishDate => WoStatusGridQuery.ApplyFilter(q, row => row.CompFinishDate, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterItemNameAndCode => q.Where(WoStatusSearchExpression(filter.Text)),
                WoStatusGridQuery.FilterItemNameAndCode2 => WoStatusGridQuery.ApplyFilter(
                    q,
                    row => row.ItemNameAndCode2!.Replace("_x000D_", "\r"),
                    filter.Operator,
                    filter.Text),
                WoStatusGridQuery.FilterProductionOrder => WoStatusGridQuery.ApplyFilter(q, row => row.ProductionOrder, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterQty => WoStatusGridQuery.ApplyFilter(q, row => (decimal)row.Qty, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterUoM => WoStatusGridQuery.ApplyFilter(q, row => row.UoM, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterBaseRef => WoStatusGridQuery.ApplyFilter(q, row => row.BaseRef, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterCreateDate => WoStatusGridQuery.ApplyFilter(q, row => row.CreateDate, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterPoLineNo => WoStatusGridQuery.ApplyFilter(q, row => row.PoLineNo, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterFinishDate => WoStatusGridQuery.ApplyFilter(q, row => row.FinishDate, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterWarehouse => WoStatusGridQuery.ApplyFilter(q, row => row.Warehouse, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterHeaderNo => WoStatusGridQuery.ApplyFilter(q, row => row.HeaderNo, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterOriginNumber => WoStatusGridQuery.ApplyFilter(q, row => row.OriginNumber, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterCustRef => WoStatusGridQuery.ApplyFilter(q, row => row.CustRef, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterLgtNum => WoStatusGridQuery.ApplyFilter(q, row => row.LgtNum, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterUserSign => WoStatusGridQuery.ApplyFilter(q, row => row.UserSign, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterProduction => WoStatusGridQuery.ApplyFilter(
                    q,
                    row => row.Production ? "Production" : "",
                    filter.Operator,
                    filter.Text),
                WoStatusGridQuery.FilterCertReq => WoStatusGridQuery.ApplyFilter(q, row => row.CertReq, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterTypeWO => WoStatusGridQuery.ApplyFilter(
                    q,
                    row =>
                        (row.TypeWO == LineType.WO ? LineType.WO.GetDescription() : LineType.Normal.GetDescription()) +
                        (row.Production ? "/Production" : ""),
                    filter.Operator,
                    filter.Text),
                WoStatusGridQuery.FilterSaleLineNo => WoStatusGridQuery.ApplyFilter(q, row => row.SaleLineNo, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterCompRef => WoStatusGridQuery.ApplyFilter(q, row => row.CompRef, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterContactPerson => WoStatusGridQuery.ApplyFilter(q, row => row.ContactPerson, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterOperatorCheckedBy => WoStatusGridQuery.ApplyFilter(q, row => row.OperatorCheckedBy, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterOperatorSafetyShoes => WoStatusGridQuery.ApplyFilter(q, row => row.OperatorSafetyShoes, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterOperatorApron => WoStatusGridQuery.ApplyFilter(q, row => row.OperatorApron, filter.Operator, filter.Text),
                WoStatusGridQuery.FilterOperatorHairnets => WoStatusGridQuery.ApplyFilter(q, row => row.OperatorHairnets, filter.Operator, filter.Text),
                _ => q
            };

        // An exact CardCode match. Rows without a sales order have CardCode "" and are excluded
        // whenever a code is given.
        if (!string.IsNullOrWhiteSpace(query.CustomerCode))
            q = q.Where(r => r.CardCode == query.CustomerCode);

        // Ordering is applied after all filters so that both callers get rows in DocEntry order.
        return q.OrderBy(r => r.Row);
    }

    /// <summary>
    /// Builds the predicate for the ItemNameAndCode column. The text is split on commas, each part
    /// is trimmed and turned into an ends-with filter, and the parts are OR-ed together. For
    /// example, "A1, B2" matches rows ending in "A1" or in "B2".
    /// </summary>
    private static Expression<Func<GridRow, bool>> WoStatusSearchExpression(string? searchText)
    {
        Expression<Func<GridRow, bool>> result = row => false;
        // Null text gives an empty array and so the always-false predicate, which matches no rows.
        // An empty string still splits into one empty value and takes the path below.
        string[] searchValues = searchText?.Split(',') ?? [];
        if (searchValues.Length == 0)
            return result;

        // Every sub-expression is built against this single parameter so they can be joined into
        // one lambda. Expressions built on separate parameters could not be combined this way.
        ParameterExpression parameter = Expression.Parameter(typeof(GridRow), "row");
        // Parts for which BuildFilterExpression returns null are skipped. Aggregate has no seed,
        // so at least one part must produce an expression.
        Expression body = searchValues
            .Select(value => new WoStatusFilter { Operator = TextFilterOperator.EndsWith, Text = value.Trim() })
            .Select(filter => WoStatusGridQuery.BuildFilterExpression(parameter, filter))
            .Where(expression => expression is not null)
            .Cast<Expression>()
            .Aggregate((left, right) => Expression.OrElse(left, right));

        return Expression.Lambda<Func<GridRow, bool>>(body, parameter);
    }
}
