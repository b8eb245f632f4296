/*
 * Computes a numeric work-order routing status for each grid row from the master routing rows that
 * share the row position's DocEntry and LineNumber. The constructor keeps the database context and
 * builds the grid map from it, so the map and the status expression use the same context.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Models.Views.WorkOrderRoutingStatus;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;

namespace BeasBusiness.Services.Implementations.Views.WoStatus
{
    public partial class WoStatusService : IWoStatusRepository
    {
        private readonly BeasDbContext _beasContext;

        // Work-order routing status values.
        private const int WoStatusNotStarted = 0;
        private const int WoStatusStarted = 1;
        private const int WoStatusInProgress = 2;
        private const int WoStatusCompleted = 3;

        /// <summary>
        /// Only routing rows with this position type count toward a status.
        /// </summary>
        private const string MasterPositionType = "master";

        private const string RiskTagDelayed = "delayed";
        private const string RiskTagDelayAlert = "delayalert";
        private const string RiskTagQuantityRisk = "quantityrisk";
        private const string RiskTagBlocked = "blocked";

        private readonly ExpressionFilterMap<GridRow> _gridMap;

        public WoStatusService(BeasDbContext beasContext)
        {
            _beasContext = beasContext;
            _gridMap = BuildGridMap(beasContext);
        }

        /// <summary>
        /// Tests run in order and the first match wins. Completed needs at least one master row,
        /// with every row at InWork 2 and Closed 1. Otherwise any row at (2,1) or (1,0) gives
        /// InProgress, and otherwise any row at (2,0) gives Started. Example: rows (2,1) and (2,0)
        /// give 2, and a lone (2,0) gives 1. With no rows the Any guard fails and the result is 0.
        /// </summary>
        private static Expression<Func<GridRow, int>> WoStatusExpression(BeasDbContext ctx)
        {
            // The expression tree captures ctx, so a query provider can translate the nested Any
            // and Count calls.
            return x => ctx.WorkOrderRoutingStatus.Any(r =>
                            r.PositionType == MasterPositionType &&
                            r.DocEntry == x.Pos.DocEntry &&
                            r.LineNumber == x.Pos.LineNumber) &&
                        ctx.WorkOrderRoutingStatus.Count(r =>
                            r.PositionType == MasterPositionType &&
                            r.DocEntry == x.Pos.DocEntry &&
                            r.LineNumber == x.Pos.LineNumber &&
                            (r.InWork != 2 || r.Closed != 1)) == 0
                ? WoStatusCompleted
                : (ctx.WorkOrderRoutingStatus.Any(r =>
                        r.PositionType == MasterPositionType &&
                        r.DocEntry == x.Pos.DocEntry &&
                        r.LineNumber == x.Pos.LineNumber &&
                        ((r.InWork == 2 && r.Closed == 1) || (r.InWork == 1 && r.Closed == 0)))
                    ? WoStatusInProgress
                    : (ctx.WorkOrderRoutingStatus.Any(r =>
                            r.PositionType == MasterPositionType &&
                            r.DocEntry == x.Pos.DocEntry &&
                            r.LineNumber == x.Pos.LineNumber &&
                            r.InWork == 2 &&
                            r.Closed == 0)
                        ? WoStatusStarted
                        : WoStatusNotStarted));
        }
    }
}
