/*
 * Builds one page of work order position rows for a status grid. A base query is narrowed by
 * static filters, risk tag filters and grid column filters. It is counted for the total, then
 * sorted, paged and projected into row DTOs. A status code for each row is worked out in the
 * database from routing status records of the master position type. Operation progress and derived
 * fields are then added to the loaded page only.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Views.WorkOrderRoutingStatus;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.WoStatus;

public partial class WoStatusService : IWoStatusRepository
{
    public async Task<BeasResults<WoStatusGridRowDto>> GetWoStatusPaginatedAsync(Query query,
        CancellationToken cancellationToken = default)
    {
        var q = BuildBaseQuery();
        q = ApplyStaticFilters(q, query);
        q = ApplyRiskTagsFilter(q, query.Filter);
        q = q.BuildFilter(query.Filter, _gridMap);

        // The count is taken after every filter but before sorting and paging, so TotalCount is
        // the whole filtered row count and not the size of this page.
        var total = await q.CountAsync(cancellationToken);

        var sorted = q.BuildSort(query.Sort, _gridMap);
        // With no requested sort the rows are ordered by DocEntry, then LineNumber, so Skip and
        // Take see a fixed order from one page request to the next.
        if (query.Sort == null || query.Sort.Count == 0)
        {
            sorted = sorted
                .OrderBy(x => x.Pos.DocEntry)
                .ThenBy(x => x.Pos.LineNumber);
        }

        // Page is treated as 1-based: Page 3 with MaxToShow 20 skips 40 rows and takes rows 41 to
        // 60.
        var skip = (query.Page - 1) * query.MaxToShow;
        var paged = sorted.Skip(skip).Take(query.MaxToShow);

        // WoStatus is 3 when routing rows exist and every one has InWork 2 and Closed 1. Otherwise
        // it is 2 if any row is InWork 2 with Closed 1, or InWork 1 with Closed 0. Otherwise it is
        // 1 if any row is InWork 2 with Closed 0, and 0 in all other cases, including when there
        // are no routing rows. A missing sales order gives SoNumber 0 and null customer and due
        // date.
        var results = await paged.Select(x => new WoStatusGridRowDto
        {
            WoId = x.Pos.DocEntry,
            WoPosId = x.Pos.LineNumber,
            SoNumber = x.So != null ? x.So.DocNum : 0,
            SalesOrderLine = x.Pos.SalesOrderLine,
            ItemCode = x.Pos.ItemCode,
            ItemName = x.Pos.ItemName,
            CardCode = x.So != null ? x.So.CardCode : null,
            CardName = x.So != null ? x.So.CardName : null,
            QuantityPlanned = x.Pos.QuantityPlanned ?? 0,
            QuantityMade = x.Pos.QuantityMade ?? 0,
            Uom = x.Pos.UnitOfMeasureCode,
            PlanStartDate = x.Pos.StartDate,
            SoDeliveryDate = x.So != null ? x.So.DocDueDate : null,
            WoDeliveryDate = x.Pos.DeliveryDate,
            IsClosed = x.Pos.Closed ? 1 : 0,
            IsBlocked = x.Header.Locked ? 1 : 0,
            WoStatus = _beasContext.WorkOrderRoutingStatus
                           .Any(r => r.PositionType == MasterPositionType
                                     && r.DocEntry == x.Pos.DocEntry
                                     && r.LineNumber == x.Pos.LineNumber)
                       && _beasContext.WorkOrderRoutingStatus
                           .Count(r => r.PositionType == MasterPositionType
                                       && r.DocEntry == x.Pos.DocEntry
                                       && r.LineNumber == x.Pos.LineNumber
                                       && (r.InWork != 2 || r.Closed != 1)) == 0
                ? 3
                : _beasContext.WorkOrderRoutingStatus.Any(r => r.PositionType == MasterPositionType
                                                               && r.DocEntry == x.Pos.DocEntry
                                                               && r.LineNumber == x.Pos.LineNumber
                                                               && ((r.InWork == 2 && r.Closed == 1) ||
                                                                   (r.InWork == 1 && r.Closed == 0)))
                    ? 2
                    : _beasContext.WorkOrderRoutingStatus.Any(r => r.PositionType == MasterPositionType
                                                                   && r.DocEntry == x.Pos.DocEntry
                                                                   && r.LineNumber == x.Pos.LineNumber
                                                                   && r.InWork == 2
                                                                   && r.Closed == 0)
                        ? 1
                        : 0
        }).ToListAsync(cancellationToken);

        // The progress lookup and the derived-field step are skipped when the page is empty.
        if (results.Count > 0)
        {
            await PopulateGridOperationProgress(results, cancellationToken);
            ComputeGridDerivedFields(results);
        }

        // Page and PageSize repeat the request values, not the number of rows returned.
        return new BeasResults<WoStatusGridRowDto>
        {
            Results = results,
            TotalCount = total,
            Page = query.Page,
            PageSize = query.MaxToShow
        };
    }
}
