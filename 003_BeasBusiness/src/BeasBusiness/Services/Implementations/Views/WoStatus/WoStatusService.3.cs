/*
 * Narrows a work-order status grid query using fixed criteria from the request: either an exact
 * sales-order position, or a sales-order number and line, plus customer code and open status. Each
 * filter adds a Where clause to the IQueryable, so EF Core runs the correlated material and
 * sales-order subqueries in the database.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Views.WoStatus
{
    public partial class WoStatusService : IWoStatusRepository
    {
        private IQueryable<GridRow> ApplyStaticFilters(
     IQueryable<GridRow> q,
     WoStatusGridQuery query)
        {
            if (query.SoDocEntry > 0 && query.SalesOrderLine >= 0)
            {
                int soDocEntry = query.SoDocEntry!.Value;
                int soLine = query.SalesOrderLine!.Value;
                // A null or empty base type falls back to "K", the literal the SoNumber branch
                // also uses.
                string baseType = string.IsNullOrEmpty(query.BaseType) ? "K" : query.BaseType;

                // Keeps stage-0 positions tied to the sales-order line directly, or through a
                // material row with the same DocEntry and LineNumber.
                q = q.Where(x =>
                    x.Pos.Stage == 0
                    && ((x.Pos.BaseType == baseType
                         && x.Pos.BaseEntry == soDocEntry
                         && x.Pos.BaseLine == soLine)
                        ||
                        _beasContext.WorkOrderMaterials
                            .Any(b =>
                                b.DocEntry == x.Pos.DocEntry
                                && b.LineNumber == x.Pos.LineNumber
                                && b.BaseType == baseType
                                && b.BaseDocEntry == soDocEntry
                                && b.BaseLine == soLine))
                );
            }
            else
            {
                if (query.SoNumber > 0)
                        {
                            int soNum = query.SoNumber!.Value;

                            // Matches on the joined sales order's DocNum, or on a "K" material row
                            // whose base sales order has that DocNum.
                            q = q.Where(x =>
                                (x.So != null
                                 && x.So.DocNum == soNum)
                                ||
                                _beasContext.WorkOrderMaterials
                                    .Any(b =>
                                        b.DocEntry == x.Pos.DocEntry
                                        && b.LineNumber == x.Pos.LineNumber
                                        && b.BaseType==  "K"
                                        && _beasContext.SalesOrders.Any(o => o.DocEntry==b.BaseDocEntry && o.DocNum==soNum))
                            );
                        }

                        // The line filter applies even when no SoNumber was given.
                        if (query.SalesOrderLine
                     >=
                    0)
            {
                q = q.Where(x => x.Pos.SalesOrderLine == query.SalesOrderLine);
            }
            }
            // Rows without a joined sales order are dropped.
            if (!string.IsNullOrWhiteSpace(query.CardCode))
                q = q.Where(x => x.So != null && x.So.CardCode == query.CardCode);

            if (query.OnlyOpen)
                q = q.Where(x => (!x.Pos.Closed || x.Pos.ClosedDate == null));

            return q;
        }
    }
}
