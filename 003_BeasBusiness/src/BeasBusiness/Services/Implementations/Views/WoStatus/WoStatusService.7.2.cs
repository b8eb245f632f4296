/*
 * Attaches production progress to grid rows. It reads the routing status lines of the master
 * position type for the rows' work orders in one query, then matches them in memory per work order
 * and position. Every row leaves with a ProductionProgress value, which is empty when no routing
 * line matches.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Others.Shared;
using BeasBusiness.Data;
using BeasBusiness.Models.Views.WorkOrderRoutingStatus;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;

namespace BeasBusiness.Services.Implementations.Views.WoStatus;

public partial class WoStatusService : IWoStatusRepository
{
    public async Task EnrichWithProgressAsync(List<WoStatusGridRowDto> rows, CancellationToken cancellationToken = default)
    {
        List<int> woIds = rows
            .Select(r => r.WoId)
            .Distinct()
            .ToList();

        // Only the keys and the two status columns are fetched. Each group is sorted again by
        // LineNumber2 below, so the later Take(10) always keeps the lowest operation numbers.
        var lineStatusRows = await _beasContext.WorkOrderRoutingStatus
            .AsNoTracking()
            .Where(r => r.PositionType == MasterPositionType && woIds.Contains(r.DocEntry))
            .OrderBy(r => r.DocEntry)
            .ThenBy(r => r.LineNumber)
            .ThenBy(r => r.LineNumber2)
            .Select(r => new
            {
                r.DocEntry,
                r.LineNumber,
                r.LineNumber2,
                r.InWork,
                r.Closed
            })
            .ToListAsync(cancellationToken);

        // The database query matched on work order alone and may return positions that are not in
        // the grid, so routing lines are also filtered by exact (work order, position) pair.
        HashSet<(int WoId, int WoPosId)> woPairSet = rows
            .Select(r => (r.WoId, r.WoPosId))
            .ToHashSet();

        var progressByWoAndPosition = lineStatusRows
            .Where(r => woPairSet.Contains((r.DocEntry, r.LineNumber)))
            .GroupBy(r => (r.DocEntry, r.LineNumber))
            .ToDictionary(
                g => g.Key,
                g =>
                {
                    var allRows = g
                        .OrderBy(x => x.LineNumber2)
                        .ToList();

                    // Total counts every operation of the position, while Details keeps at most
                    // ten; for 14 operations the row gets Total 14 and ten results.
                    return new
                    {
                        Total = allRows.Count,
                        Details = allRows
                            .Take(10)
                            .Select(x =>
                            {
                                // InWork 2 with Closed 1 gives 3, InWork 1 with Closed 0 gives 2,
                                // and InWork 2 with Closed 0 gives 1. Any other combination, such
                                // as InWork 1 with Closed 1, gives 0.
                                WorkOrderProgressResultDto progress = new()
                                {
                                    WoId = x.DocEntry,
                                    WoPosId = x.LineNumber,
                                    WoOperationId = x.LineNumber2,
                                    ProgressionId =
                                        (x.InWork == 2 && x.Closed == 1) ? 3 :
                                        (x.InWork == 1 && x.Closed == 0) ? 2 :
                                        (x.InWork == 2 && x.Closed == 0) ? 1 : 0
                                };

                                return progress;
                            })
                            .ToList()
                    };
                }
            );

        foreach (WoStatusGridRowDto row in rows)
        {
            var key = (row.WoId, row.WoPosId);
            if (!progressByWoAndPosition.TryGetValue(key, out var progress))
            {
                row.ProductionProgress = new WorkOrderProgressDto
                {
                    Total = 0,
                    Results = new List<WorkOrderProgressResultDto>()
                };
                continue;
            }

            // Grid rows that share the same work order and position receive the same Details list
            // instance.
            row.ProductionProgress = new WorkOrderProgressDto
            {
                Total = progress.Total,
                Results = progress.Details
            };
        }
    }
}
