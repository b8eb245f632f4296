/*
 * Fills each grid row's production progress from the routing status records of master positions,
 * changing the rows in place. One query loads the status records for all distinct work order ids.
 * In memory, only records whose (DocEntry, LineNumber) matches some row's (WoId, WoPosId) are kept
 * and grouped per pair. Each row then gets its pair's operation count and up to ten progression
 * details.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.WoStatus;

public partial class WoStatusService : IWoStatusRepository
{
    private async Task AttachProductionProgressAsync(List<WoStatusGridRowDto> rows, CancellationToken cancellationToken)
    {
        var woIds = rows
            .Select(r => r.WoId)
            .Distinct()
            .ToList();

        // The database filter uses only the work order ids, so it can return positions no row
        // asked for; the exact pair match happens in memory afterwards.
        var raw = await _beasContext.WorkOrderRoutingStatus
            .AsNoTracking()
            .Where(r => r.PositionType == MasterPositionType && woIds.Contains(r.DocEntry))
            .OrderBy(r => r.DocEntry)
            .ThenBy(r => r.LineNumber)
            .ThenBy(r => r.LineNumber2)
            .Select(r => new
            {
                DocEntry = r.DocEntry,
                LineNumber = r.LineNumber,
                LineNumber2 = r.LineNumber2,
                InWork = r.InWork,
                Closed = r.Closed
            })
            .ToListAsync(cancellationToken);

        var woPairSet = rows
            .Select(r => (r.WoId, r.WoPosId))
            .ToHashSet();

        var grouped = raw
            .Where(r => woPairSet.Contains((r.DocEntry, r.LineNumber)))
            .GroupBy(r => (r.DocEntry, r.LineNumber))
            .ToDictionary(
                g => g.Key,
                g =>
                {
                    // Sorting by operation line makes the ten details kept below the first ten
                    // operations of the position.
                    var rowsForPair = g.OrderBy(x => x.LineNumber2).ToList();
                    // Total counts every operation, not just the ones detailed: a position with 14
                    // operations gives Total 14 and 10 results.
                    var total = rowsForPair.Count;

                    var results = rowsForPair
                        .Take(10)
                        .Select(x =>
                        {
                            int progressionId;

                            // InWork 2 with Closed 1 maps to 3, InWork 1 with Closed 0 to 2, and
                            // InWork 2 with Closed 0 to 1. Any other pair, such as InWork 1 with
                            // Closed 1, maps to 0.
                            if (x.InWork == 2 && x.Closed == 1)
                                progressionId = 3;
                            else if (x.InWork == 1 && x.Closed == 0)
                                progressionId = 2;
                            else if (x.InWork == 2 && x.Closed == 0)
                                progressionId = 1;
                            else
                                progressionId = 0;

                            return new WorkOrderProgressResultDto
                            {
                                WoId = x.DocEntry,
                                WoPosId = x.LineNumber,
                                WoOperationId = x.LineNumber2,
                                ProgressionId = progressionId
                            };
                        })
                        .ToList();

                    return (Total: total, Details: results);
                });

        foreach (var row in rows)
        {
            var key = (row.WoId, row.WoPosId);

            // A row with no matching records gets Total 0 and an empty list instead of a null
            // progress.
            if (!grouped.TryGetValue(key, out var progress))
            {
                row.ProductionProgress = new WorkOrderProgressDto
                {
                    Total = 0,
                    Results = []
                };

                continue;
            }

            row.ProductionProgress = new WorkOrderProgressDto
            {
                Total = progress.Total,
                Results = progress.Details
            };
        }
    }
}
