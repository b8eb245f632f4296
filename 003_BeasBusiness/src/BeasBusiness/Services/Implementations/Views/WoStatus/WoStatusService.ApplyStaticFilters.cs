/*
 * Narrows the work-order status grid query with fixed filters before it runs. If both a
 * sales-order entry and line are given, only stage-0 positions tied to that exact line stay,
 * matched on the position itself or on one of its material rows. Otherwise the filter matches by
 * sales-order number, line, or both. The customer and open-only filters apply in either case.
 */
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.WoStatus
{
    public partial class WoStatusService
    {
        private IQueryable<GridRow> ApplyStaticFilters(IQueryable<GridRow> q, WoStatusGridQuery query)
        {
            if (query.SoDocEntry is > 0 && query.SalesOrderLine is >= 0)
            {
                var soDocEntry = query.SoDocEntry!.Value;
                var soLine = query.SalesOrderLine!.Value;
                var baseType = string.IsNullOrEmpty(query.BaseType) ? "K" : query.BaseType;

                q = q.Where(x =>
                    x.Pos.Stage == 0 &&
                    (
                        (x.Pos.BaseType == baseType && x.Pos.BaseEntry == soDocEntry && x.Pos.BaseLine == soLine)
                        || _beasContext.WorkOrderMaterials.Any(b =>
                            b.DocEntry == x.Pos.DocEntry &&
                            b.LineNumber == x.Pos.LineNumber &&
                            (b.BaseType == baseType && b.BaseDocEntry == soDocEntry && b.BaseLine == soLine)
                        )
                    )
                );
            }
            else
            {
                if (query.SoNumber is > 0)
                {
                    var soNum = query.SoNumber!.Value;
                    // A row also passes with no joined sales order when one of its "K" material
                    // rows points to a sales order carrying this number.
                    q = q.Where(x =>
                        (x.So != null && x.So.DocNum == soNum) ||
                        _beasContext.WorkOrderMaterials.Any(b =>
                            b.DocEntry == x.Pos.DocEntry &&
                            b.LineNumber == x.Pos.LineNumber &&
                            b.BaseType == "K" &&
                            _beasContext.SalesOrders.Any(s => s.DocEntry == b.BaseDocEntry && s.DocNum == soNum)
                        )
                    );
                }
                // Runs even without SoNumber and compares the position's own SalesOrderLine, not a
                // base line.
                if (query.SalesOrderLine is >= 0)
                    q = q.Where(x => x.Pos.SalesOrderLine == query.SalesOrderLine.Value);
            }

            if (!string.IsNullOrWhiteSpace(query.CardCode))
                q = q.Where(x => x.So != null && x.So.CardCode == query.CardCode);

            if (query.OnlyOpen)
                q = q.Where(x => x.Pos.ClosedDate == null);

            return q;
        }
    }
}
