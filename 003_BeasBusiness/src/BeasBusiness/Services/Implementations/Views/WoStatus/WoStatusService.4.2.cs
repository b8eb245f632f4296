/*
 * Turns a numeric routing-status value into a translatable predicate over grid rows. The predicate
 * tests the routing status rows that share the row position's DocEntry and LineNumber and have the
 * master position type. Each code from 0 to 3 combines Any and Count checks on their InWork and
 * Closed values. Any other input yields null, and exclude negates the chosen predicate.
 */
using System;
using BeasBusiness.Data;
using BeasBusiness.Models.Views;
using BeasBusiness.Models.Views.WorkOrderRoutingStatus;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Views.WoStatus
{
    public partial class WoStatusService : IWoStatusRepository
    {
        private sealed partial class StatusFilterContext
        {
            internal Expression<Func<WoStatusService.GridRow, bool>> BuildRoutingStatusFilter(string value, string column, string strategy, bool exclude)
            {
                int status;
                // A non-numeric value such as "abc" returns null instead of throwing, so no filter
                // is applied.
                if (!int.TryParse(value, out status))
                {
                    return null;
                }
                Expression<Func<WoStatusService.GridRow, bool>> filter;
                switch (status)
                {
                    // Matches only when the position has routing rows and every one is InWork 2
                    // with Closed 1. Rows (2,1),(2,1) match, but (2,1),(2,0) do not.
                    case 3:
                        filter = x =>
                            ctx.WorkOrderRoutingStatus.Any(r =>
                                r.PositionType == MasterPositionType
                                && r.DocEntry == x.Pos.DocEntry
                                && r.LineNumber == x.Pos.LineNumber)
                            && ctx.WorkOrderRoutingStatus.Count(r =>
                                r.PositionType == MasterPositionType
                                && r.DocEntry == x.Pos.DocEntry
                                && r.LineNumber == x.Pos.LineNumber
                                && (r.InWork != 2 || r.Closed != 1)) == 0;
                        break;
                    // Needs one row that is (2,1) or (1,0) plus one row that is not (2,1). With
                    // rows (2,1),(2,0), the first row meets the first test and the second row
                    // meets the second.
                    case 2:
                        filter = x =>
                            ctx.WorkOrderRoutingStatus.Any(r =>
                                r.PositionType == MasterPositionType
                                && r.DocEntry == x.Pos.DocEntry
                                && r.LineNumber == x.Pos.LineNumber
                                && ((r.InWork == 2 && r.Closed == 1) || (r.InWork == 1 && r.Closed == 0)))
                            && ctx.WorkOrderRoutingStatus.Any(r =>
                                r.PositionType == MasterPositionType
                                && r.DocEntry == x.Pos.DocEntry
                                && r.LineNumber == x.Pos.LineNumber
                                && (r.InWork != 2 || r.Closed != 1));
                        break;
                    // Needs a (2,0) row and no (2,1) or (1,0) row, so (2,0),(0,0) matches but
                    // (2,0),(1,0) does not.
                    case 1:
                        filter = x =>
                            ctx.WorkOrderRoutingStatus.Any(r =>
                                r.PositionType == MasterPositionType
                                && r.DocEntry == x.Pos.DocEntry
                                && r.LineNumber == x.Pos.LineNumber
                                && r.InWork == 2
                                && r.Closed == 0)
                            && ctx.WorkOrderRoutingStatus.Count(r =>
                                r.PositionType == MasterPositionType
                                && r.DocEntry == x.Pos.DocEntry
                                && r.LineNumber == x.Pos.LineNumber
                                && ((r.InWork == 2 && r.Closed == 1) || (r.InWork == 1 && r.Closed == 0))) == 0;
                        break;
                    // Rejects only positions with a (2,0) row, so a position with no routing rows
                    // passes here, unlike under status 3.
                    case 0:
                        filter = x =>
                            ctx.WorkOrderRoutingStatus.Count(r =>
                                r.PositionType == MasterPositionType
                                && r.DocEntry == x.Pos.DocEntry
                                && r.LineNumber == x.Pos.LineNumber
                                && r.InWork == 2
                                && r.Closed == 0) == 0;
                        break;
                    default:
                        filter = null;
                        break;
                }
                if (filter == null)
                {
                    return null;
                }
                if (exclude)
                {
                    // The existing parameter is reused so the negated body still refers to the
                    // lambda's own bound parameter.
                    ParameterExpression row = filter.Parameters[0];
                    return Expression.Lambda<Func<WoStatusService.GridRow, bool>>(Expression.Not(filter.Body), row);
                }
                return filter;
            }
        }
    }
}
