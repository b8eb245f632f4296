/*
 * Returns one page of work-order status grid rows, together with the total number of rows that
 * match the filters. The query starts from a base query whose rows carry a position, its header
 * and an optional sales order. It is narrowed by static filters, the risk-tag filter and grid
 * filters mapped through _gridMap, then counted, sorted, paged and projected to WoStatusGridRowDto
 * inside the database. After the page is loaded, its rows get operation progress and derived
 * fields in memory.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Models.Views.WorkOrderRoutingStatus;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.WoStatus;

public partial class WoStatusService : IWoStatusRepository
{
    ///<inheritdoc cref="IWoStatusRepository.GetAll"/>
    public async Task<BeasResults<WoStatusGridRowDto>> GetAll(GridQueryDto query, CancellationToken cancellationToken)
    {
        var q = BuildBaseQuery();
        q = ApplyStaticFilters(q, query);
        // The risk-tag filter gets its own pass ahead of the generic filter, which resolves its
        // fields through _gridMap.
        q = ApplyRiskTagsFilter(q, query.Filter);
        q = Formatters.BuildFilter(q, query.Filter, _gridMap);

        // The count is taken after all filters but before sorting and paging, so TotalCount covers
        // every matching row and not just the current page.
        var total = await q.CountAsync(cancellationToken);

        // default sort stays on document, then line
        var ordered = Formatters.BuildSort(q, query.Sort, _gridMap);

        // With no requested sort, the rows are ordered by document and then line, so Skip/Take
        // gives the same pages on every call.
        if ((query.Sort == null || query.Sort.Count == 0))
        {
            ordered = ordered.OrderBy(x => x.Pos.DocEntry).ThenBy(x => x.Pos.LineNumber);
        }

        // Page is 1-based, so page 3 with MaxToShow 20 skips 40 rows and returns rows 41 to 60.
        var skip = (query.Page - 1) * query.MaxToShow;

        // WoStatus is worked out from the position's routing rows of MasterPositionType. It is 3
        // when such rows exist and every one has InWork 2 and Closed 1. Otherwise it is 2 when any
        // row is either InWork 2 and Closed 1 or InWork 1 and Closed 0. Otherwise it is 1 when any
        // row is InWork 2 and Closed 0. A position with no routing rows gets 0.
        var projected = ordered
                        .Skip(skip)
                        .Take(query.MaxToShow)
                        .Select(x => new WoStatusGridRowDto
        {
            WoId = x.Pos.DocEntry,
            WoPosId = x.Pos.LineNumber,

            // columns we keep
            SoNumber            = x.So != null ? x.So.DocNum : 0, // consumed as int in the row type
            SalesOrderLine      = x.Pos.SalesOrderLine,

            ItemCode            = x.Pos.ItemCode,
            ItemName            = x.Pos.ItemName,

            CardCode            = x.So != null ? x.So.CardCode  : null,
            CardName            = x.So != null ? x.So.CardName  : null,

            QuantityPlanned     = x.Pos.QuantityPlanned ?? 0,
            QuantityMade        = x.Pos.QuantityMade    ?? 0,
            Uom                 = x.Pos.UnitOfMeasureCode,

            PlanStartDate       = x.Pos.StartDate,
            SoDeliveryDate      = x.So != null ? x.So.DocDueDate : null,
            WoDeliveryDate      = x.Pos.DeliveryDate,

            IsClosed            = x.Pos.Closed ? 1 : 0,
            // from joined WO header
            IsBlocked           = x.Header.Locked ? 1 : 0,

            WoStatus            = _beasContext.WorkOrderRoutingStatus
                                              .Any(r => r.PositionType == MasterPositionType
                                                     && r.DocEntry == x.Pos.DocEntry
                                                     && r.LineNumber == x.Pos.LineNumber)
                                  && _beasContext.WorkOrderRoutingStatus
                                                 .Count(r => r.PositionType == MasterPositionType
                                                          && r.DocEntry == x.Pos.DocEntry
                                                          && r.LineNumber == x.Pos.LineNumber
                                                          && (r.InWork != 2 || r.Closed != 1)) == 0
                                      ? 3
                                      : (_beasContext.WorkOrderRoutingStatus
                                                     .Any(r => r.PositionType == MasterPositionType
                                                            && r.DocEntry == x.Pos.DocEntry
                                                            && r.LineNumber == x.Pos.LineNumber
                                                            && ((r.InWork == 2 && r.Closed == 1)
                                                             || (r.InWork == 1 && r.Closed == 0)))
                                             ? 2
                                             : (_beasContext.WorkOrderRoutingStatus
                                                            .Any(r => r.PositionType == MasterPositionType
                                                                   && r.DocEntry == x.Pos.DocEntry
                                                                   && r.LineNumber == x.Pos.LineNumber
                                                                   && r.InWork == 2
                                                                   && r.Closed == 0)
                                                    ? 1
                                                    : 0)),
        });

        var list = await projected.ToListAsync(cancellationToken);

        // An empty page skips both in-memory passes.
        if (list.Count > 0)
        {
            // Operation progress is filled in first, and the derived fields are computed
            // afterwards over the same list.
            await PopulateGridOperationProgress(list, cancellationToken);
            ComputeGridDerivedFields(list);
        }

        // Page and PageSize repeat the request, so a caller can combine them with TotalCount to
        // work out the page count.
        return new BeasResults<WoStatusGridRowDto>
        {
            Results = list,
            TotalCount = total,
            Page = query.Page,
            PageSize = query.MaxToShow
        };
    }
}
