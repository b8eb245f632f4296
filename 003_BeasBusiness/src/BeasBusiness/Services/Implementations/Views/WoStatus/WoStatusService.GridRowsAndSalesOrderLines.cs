/*
 * Serves the work order status grid. It narrows a query of joined work order position, header and
 * sales order rows by risk tags taken from a JSON filter array, and fills each result row's
 * production progress from routing status records. It also computes the quantity summary and risk
 * tags in memory and lists the lines of a sales order by its document number. The risk tag rules
 * exist twice, as query expressions in the filter and as plain checks on the DTOs, so changing one
 * set leaves the other as it was.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Text.Json;

namespace BeasBusiness.Services.Implementations.Views.WoStatus
{
    public partial class WoStatusService : IWoStatusRepository
    {
        /// <summary>
        /// Row shape the query works on before projection; the filter expressions reach through Pos
        /// and Header, so they must stay on this type.
        /// </summary>
        private sealed class GridRow
        {
            public required BeasBusiness.Models.WorkOrder.WorkOrderPosition.WorkOrderPositionDB Pos { get; init; }
            public required BeasBusiness.Models.WorkOrder.WorkOrderDB Header { get; init; }
            public required BeasBusiness.Models.SalesOrder.SalesOrderDB So { get; init; }
        }

        /// <summary>
        /// Every array entry with selector "riskTags", a non-empty value and strategy "equalTo" or
        /// "is" (default "equalTo") adds its own Where, so several entries combine with AND. A null
        /// or non-array filter, or an unknown tag, leaves the query unchanged.
        /// </summary>
        private IQueryable<GridRow> ApplyRiskTagsFilter(IQueryable<GridRow> q, JsonElement? filterElement)
        {
            if (filterElement is not { } fe || fe.ValueKind != JsonValueKind.Array)
                return q;

            // Read once so every criterion in this call compares against the same day.
            var today = DateTime.Today;
            foreach (var e in fe.EnumerateArray())
            {
                if (!e.TryGetProperty("selector", out var selEl)) continue;
                if (selEl.GetString()?.Trim() != "riskTags") continue;
                if (!e.TryGetProperty("value", out var valEl)) continue;

                var value = valEl.ToString();
                if (string.IsNullOrEmpty(value)) continue;

                var strategy = e.TryGetProperty("strategy", out var sSingle)
                    ? sSingle.GetString() ?? "equalTo"
                    : "equalTo";
                if (strategy != "equalTo" && strategy != "is") continue;

                // GetBoolean throws if "exclude" is present but not a JSON true or false.
                var isNot = e.TryGetProperty("exclude", out var exE) && exE.GetBoolean();

                // The value is lowercased before matching, so "Delayed" and "delayed" select the
                // same criterion.
                Expression<Func<GridRow, bool>>? criterion = value.ToLowerInvariant() switch
                {
                    RiskTagDelayed => x => !x.Pos.Closed && x.Pos.DeliveryDate.HasValue && x.Pos.DeliveryDate.Value.Date <= today,
                    RiskTagDelayAlert => x =>
                        !x.Pos.Closed
                        && x.Pos.StartDate.HasValue
                        && x.Pos.StartDate.Value.Date > today
                        && _beasContext.WorkOrderRoutingStatus.Count(r => r.PositionType == MasterPositionType && r.DocEntry == x.Pos.DocEntry && r.LineNumber == x.Pos.LineNumber && r.InWork == 2 && r.Closed == 0) == 0,
                    RiskTagQuantityRisk => x =>
                        x.Pos.Closed
                        && (x.Pos.QuantityMade ?? 0M) < (x.Pos.QuantityPlanned ?? 0M),
                    RiskTagBlocked => x => x.Header.Locked,
                    _ => null,
                };

                if (criterion is null) continue;

                if (isNot)
                {
                    // The negated body must reuse the original parameter; a new parameter would
                    // leave the body's references to x unbound.
                    var p = criterion.Parameters[0];
                    criterion = Expression.Lambda<Func<GridRow, bool>>(Expression.Not(criterion.Body), p);
                }

                q = q.Where(criterion);
            }
            return q;
        }

        /// <summary>
        /// Sets ProductionProgress on rows that have routing records, using one query for all
        /// distinct work orders in the list.
        /// </summary>
        private async Task PopulateGridOperationProgress(List<WoStatusGridRowDto> rows, CancellationToken cancellationToken)
        {
            if (rows.Count == 0) return;

            var woIds = rows.Select(r => r.WoId).Distinct().ToList();

            var routingRows = await _beasContext.WorkOrderRoutingStatus
                .AsNoTracking()
                .Where(r => r.PositionType == MasterPositionType && woIds.Contains(r.DocEntry))
                .Select(r => new
                {
                    r.DocEntry,
                    r.LineNumber,
                    r.LineNumber2,
                    r.InWork,
                    r.Closed
                })
                .ToListAsync(cancellationToken);

            // Groups operations per position and orders them by LineNumber2. PlannedOps counts all
            // of them but only the first 10 are kept, so a position with 12 operations gets Total
            // 12 and 10 results. ProgressionId maps InWork 2 with Closed 1 to 3, InWork 1 with
            // Closed 0 to 2, InWork 2 with Closed 0 to 1, and anything else to 0.
            var routingByPosition = routingRows
                .GroupBy(r => (r.DocEntry, r.LineNumber))
                .ToDictionary(g => g.Key, g =>
                {
                    var ops = g.OrderBy(x => x.LineNumber2).ToList();
                    return new
                    {
                        PlannedOps = ops.Count,
                        Operations = ops.Take(10).Select(o => new WorkOrderProgressResultDto
                        {
                            WoId = o.DocEntry,
                            WoPosId = o.LineNumber,
                            WoOperationId = o.LineNumber2,
                            ProgressionId = o.InWork == 2 && o.Closed == 1
                                ? 3
                                : o.InWork == 1 && o.Closed == 0
                                    ? 2
                                    : o.InWork == 2 && o.Closed == 0
                                        ? 1
                                        : 0,
                        }).ToList()
                    };
                });

            foreach (var row in rows)
            {
                // Rows without routing data keep the empty ProductionProgress they start with.
                if (!routingByPosition.TryGetValue((row.WoId, row.WoPosId), out var progress) || progress.PlannedOps == 0)
                    continue;

                // Total can exceed Results.Count when a position has more than 10 operations.
                row.ProductionProgress = new WorkOrderProgressDto { Total = progress.PlannedOps, Results = progress.Operations };
            }
        }

        /// <summary>
        /// Works on the already materialized DTOs and touches no database.
        /// </summary>
        private static void ComputeGridDerivedFields(List<WoStatusGridRowDto> rows)
        {
            var today = DateTime.Today;
            foreach (var r in rows)
            {
                // Quantities come with their column's scale (10.000000); the format drops the trailing
                // zeros, so 5 made of 8 planned reads "5/8".
                r.QuantitySummary = $"{r.QuantityMade:0.######}/{r.QuantityPlanned:0.######}";

                // A new list on every call, so running this twice does not duplicate tags.
                r.RiskTags = new List<string>();
                if (r.IsClosed == 0 && r.WoDeliveryDate.HasValue && r.WoDeliveryDate.Value.Date <= today)
                    r.RiskTags.Add("Delayed");
                // Unlike the query filter, which counts routing records, DelayAlert here relies on
                // WoStatus being 0.
                if (r.IsClosed == 0 && r.PlanStartDate.HasValue && r.PlanStartDate.Value.Date > today && r.WoStatus == 0)
                    r.RiskTags.Add("DelayAlert");
                if (r.IsClosed == 1 && r.QuantityMade < r.QuantityPlanned)
                    r.RiskTags.Add("QuantityRisk");
                if (r.IsBlocked == 1)
                    r.RiskTags.Add("Blocked");
            }
        }

        /// <summary>
        /// Joins lines to their order on DocEntry and filters by the user-facing DocNum. The result
        /// is ordered by LineNum, and an unknown number gives an empty list.
        /// </summary>
        public async Task<List<SalesOrderLineLookupDto>> GetSalesOrderLinesAsync(int soNumber, CancellationToken cancellationToken)
        {
            return await _beasContext.SalesOrderLines
                .AsNoTracking()
                .Join(_beasContext.SalesOrders.AsNoTracking(),
                    line => line.DocEntry,
                    so => so.DocEntry,
                    (line, so) => new { line, so })
                .Where(x => x.so.DocNum == soNumber)
                .OrderBy(x => x.line.LineNum)
                .Select(x => new SalesOrderLineLookupDto
                {
                    LineNum = x.line.LineNum,
                    ItemCode = x.line.ItemCode,
                    ItemName = x.line.Dscription,
                    Quantity = x.line.Quantity
                })
                .ToListAsync(cancellationToken);
        }
    }
}
