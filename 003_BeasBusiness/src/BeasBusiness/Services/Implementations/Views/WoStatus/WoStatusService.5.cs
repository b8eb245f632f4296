/*
 * Turns a numeric routing status picked in a grid filter into an expression tree over GridRow. The
 * test looks at the master-position routing steps in ctx.WorkOrderRoutingStatus that share the
 * row's DocEntry and LineNumber. Each of the four recognised statuses is a different test on the
 * InWork and Closed pairs of those steps. The exclude flag wraps the chosen test in a logical not,
 * and values that don't parse or aren't recognised give null instead of a filter.
 */
using System.Linq.Expressions;
using BeasBusiness.Services.Repositories.Views;

namespace BeasBusiness.Services.Implementations.Views.WoStatus
{
    public partial class WoStatusService : IWoStatusRepository
    {
        private sealed partial class StatusFilterContext
        {
            internal Expression<Func<GridRow, bool>>? BuildRoutingStatusFilter(string value, string column, string strategy, bool exclude)
            {
                // A non-numeric value such as "abc" gives null, so the caller gets no filter
                // rather than an exception.
                if (!int.TryParse(value, out var status))
                {
                    return null;
                }

                Expression<Func<GridRow, bool>>? statusExpression;
                switch (status)
                {
                    // Status 3 needs at least one master step and none outside InWork 2, Closed 1.
                    // The Any keeps a line with no steps from matching through the zero count
                    // alone.
                    case 3:
                        statusExpression = x =>
                            ctx.WorkOrderRoutingStatus.Any(r =>
                                r.PositionType == MasterPositionType &&
                                r.DocEntry == x.Pos.DocEntry &&
                                r.LineNumber == x.Pos.LineNumber) &&
                            ctx.WorkOrderRoutingStatus.Count(r =>
                                r.PositionType == MasterPositionType &&
                                r.DocEntry == x.Pos.DocEntry &&
                                r.LineNumber == x.Pos.LineNumber &&
                                (r.InWork != 2 || r.Closed != 1)) == 0;
                        break;
                    // Status 2 needs one step at (2,1) or (1,0) and one step not at (2,1). Steps
                    // (2,1) and (2,0) match, a single (1,0) step matches on its own, and a lone
                    // (2,1) falls to status 3.
                    case 2:
                        statusExpression = x =>
                            ctx.WorkOrderRoutingStatus.Any(r =>
                                r.PositionType == MasterPositionType &&
                                r.DocEntry == x.Pos.DocEntry &&
                                r.LineNumber == x.Pos.LineNumber &&
                                ((r.InWork == 2 && r.Closed == 1) || (r.InWork == 1 && r.Closed == 0))) &&
                            ctx.WorkOrderRoutingStatus.Any(r =>
                                r.PositionType == MasterPositionType &&
                                r.DocEntry == x.Pos.DocEntry &&
                                r.LineNumber == x.Pos.LineNumber &&
                                (r.InWork != 2 || r.Closed != 1));
                        break;
                    // Status 1 needs a step at (2,0) and no step at (2,1) or (1,0). Steps (2,0)
                    // and (0,0) match, but adding a (1,0) step moves the line to status 2.
                    case 1:
                        statusExpression = x =>
                            ctx.WorkOrderRoutingStatus.Any(r =>
                                r.PositionType == MasterPositionType &&
                                r.DocEntry == x.Pos.DocEntry &&
                                r.LineNumber == x.Pos.LineNumber &&
                                r.InWork == 2 &&
                                r.Closed == 0) &&
                            ctx.WorkOrderRoutingStatus.Count(r =>
                                r.PositionType == MasterPositionType &&
                                r.DocEntry == x.Pos.DocEntry &&
                                r.LineNumber == x.Pos.LineNumber &&
                                ((r.InWork == 2 && r.Closed == 1) || (r.InWork == 1 && r.Closed == 0))) == 0;
                        break;
                    case 0:
                        // Status 0 has no existence check, so a line without master steps matches.
                        // A line with any step at (2,0), (2,1) or (1,0) does not match.
                        statusExpression = x =>
                            ctx.WorkOrderRoutingStatus.Count(r =>
                                r.PositionType == MasterPositionType &&
                                r.DocEntry == x.Pos.DocEntry &&
                                r.LineNumber == x.Pos.LineNumber &&
                                ((r.InWork == 2 && r.Closed == 0) ||
                                 (r.InWork == 2 && r.Closed == 1) ||
                                 (r.InWork == 1 && r.Closed == 0))) == 0;
                        break;
                    // Any other number, such as 4 or -1, yields null, and exclude is never applied
                    // to it.
                    default:
                        statusExpression = null;
                        break;
                }
                var lambdaExpression = statusExpression;

                if (lambdaExpression is null)
                {
                    return null;
                }

                if (exclude)
                {
                    // The negated body reuses the original parameter so the rebuilt lambda still
                    // binds x; a new parameter would leave the body pointing at an unbound one.
                    var xParam = lambdaExpression.Parameters[0];
                    return Expression.Lambda<Func<GridRow, bool>>(Expression.Not(lambdaExpression.Body), xParam);
                }

                return lambdaExpression;
            }
        }
    }
}
