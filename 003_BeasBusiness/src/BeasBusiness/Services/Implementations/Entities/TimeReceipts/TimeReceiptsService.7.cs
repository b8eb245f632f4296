/*
 * Recomputes the booking totals of one work order from its production time records and writes them
 * back onto the routing operations, routing tools, positions and the work order header. Time
 * records are first aggregated in the database per line, operation and resource position; then all
 * tracked rows that are booked or still carry values are loaded. Aggregates are copied onto
 * matching rows and rolled up per line and for the whole order. Rows with no remaining time
 * records are reset. A single save at the end persists every change together.
 */
using BeasBusiness.Context;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts
{
    /// <summary>
    /// Works only through the injected context, whose change tracker collects every edit until the
    /// final save.
    /// </summary>
    public class TimeReceiptsService(
        BeasContext beasContext) : ITimeReceiptsRepository
    {
        /// <summary>
        /// Aggregates and writes in one pass, so running it twice on unchanged time records gives
        /// the same stored values.
        /// </summary>
        public async Task GetRecalculateTimeReceiptsAsync(int docEntry, CancellationToken ct)
        {
            // A null resource position becomes 0, which later marks a group as an operation
            // booking rather than a tool booking. Missing quantities count as 0 in the sums.
            var grouped = await beasContext.ProductionTimes
                .AsNoTracking()
                .Where(t => t.BelnrId == docEntry)
                .GroupBy(t => new { t.BelposId, t.PosId, ResourcePosId = t.ResourcenposId ?? 0 })
                .Select(g => new
                {
                    g.Key.BelposId,
                    g.Key.PosId,
                    g.Key.ResourcePosId,
                    Count = g.Count(),
                    WorkTime = g.Sum(x => x.Zeit),
                    LastTime = g.Max(x => x.EndZeit),
                    Good = g.Sum(x => x.MengeGut ?? 0),
                    Scrap = g.Sum(x => x.MengeSchlecht ?? 0),
                    GoodRu = g.Sum(x => x.MengeGutRm ?? 0),
                    ScrapRu = g.Sum(x => x.MengeSchlechtRm ?? 0)
                })
                .ToListAsync(ct);

            // Loaded with tracking so that the header edits near the end are saved. If no header
            // exists, the child rows are still updated.
            var workOrder = await beasContext.WorkOrders
                .FirstOrDefaultAsync(w => w.DocEntry == docEntry, ct);

            // Line numbers and operation ids are collected separately, so the routing query below
            // can also load operations whose line and id are each booked, but not as a pair.
            var bookedLineNumbers = grouped.Select(g => g.BelposId).Distinct().ToList();
            var bookedPosIds = grouped.Select(g => g.PosId).Distinct().ToList();

            // update master positions
            var positions = await beasContext.WorkOrdersPositions.Where(p =>
                    p.DocEntry == docEntry &&
                    (bookedLineNumbers.Contains(p.LineNumber) ||
                     (p.ReceiptCount ?? 0) != 0 ||
                     (p.WorkTime ?? 0) != 0 ||
                     p.IstZeit != null))
                .ToListAsync(ct);

            var routings = await beasContext.WorkOrderRoutings
                .Where(o => o.DocEntry == docEntry &&
                            ((bookedLineNumbers.Contains(o.LineNumber) &&
                              bookedPosIds.Contains(o.PosId)) ||
                             (o.ReceiptCount ?? 0) != 0 ||
                             (o.WorkTime ?? 0) != 0 ||
                             o.ActualTime != null ||
                             (o.GoodQuantity ?? 0) != 0 ||
                             (o.ScrapQuantityActual ?? 0) != 0 ||
                             (o.GoodQuantityRu ?? 0) != 0 ||
                             (o.ScrapQuantityActualRu ?? 0) != 0))
                .ToListAsync(ct);

            var tuPas = await beasContext.WorkOrderRoutingTools
                .Where(w => w.DocEntry == docEntry &&
                            (bookedLineNumbers.Contains(w.LineNumber) ||
                             (w.ReceiptCount ?? 0) != 0 ||
                             (w.WorkTime ?? 0) != 0 ||
                             (w.GoodQuantity ?? 0) != 0 ||
                             (w.ScrapQuantityActual ?? 0) != 0 ||
                             (w.GoodQuantityRu ?? 0) != 0 ||
                             (w.ScrapQuantityActualRu ?? 0) != 0))
                .ToListAsync(ct);

            //update grouped
            foreach (var group in grouped)
            {
                if (group.ResourcePosId == 0)
                {
                    // Only the first matching operation receives the totals.
                    var routing = routings.FirstOrDefault(r => r.LineNumber == group.BelposId && r.PosId == group.PosId);
                    if (routing != null)
                    {
                        routing.ActualTime = group.LastTime;
                        routing.ReceiptCount = group.Count;
                        routing.WorkTime = group.WorkTime;
                        routing.GoodQuantity = group.Good;
                        routing.ScrapQuantityActual = group.Scrap;
                        routing.GoodQuantityRu = group.GoodRu;
                        routing.ScrapQuantityActualRu = group.ScrapRu;
                    }
                }
                else
                {
                    // Tools are matched on the group's resource position, not on its operation id.
                    var tool = tuPas.FirstOrDefault(t => t.LineNumber == group.BelposId && t.PosId == group.ResourcePosId);
                    if (tool != null)
                    {
                        tool.ReceiptCount = group.Count;
                        tool.WorkTime = group.WorkTime;
                        tool.GoodQuantity = group.Good;
                        tool.ScrapQuantityActual = group.Scrap;
                        tool.GoodQuantityRu = group.GoodRu;
                        tool.ScrapQuantityActualRu = group.ScrapRu;
                    }
                }
            }

            // Rolls operation and tool groups up per line.
            var positionGrouped = grouped
                .GroupBy(g => g.BelposId);

            foreach (var positionGroup in positionGrouped)
            {
                var position = positions.FirstOrDefault(p => p.LineNumber == positionGroup.Key);
                if (position != null)
                {
                    position.IstZeit = positionGroup.Max(g => g.LastTime);
                    position.ReceiptCount = positionGroup.Sum(g => g.Count);
                    position.WorkTime = positionGroup.Sum(g => g.WorkTime);
                }
            }

            // These sets drive the reset step. A row is only cleared when no group claims its key,
            // so the updates above are never overwritten.
            var bookedOperations = grouped
                .Where(g => g.ResourcePosId == 0)
                .Select(g => (g.BelposId, g.PosId))
                .ToHashSet();

            var bookedTools = grouped
                .Where(g => g.ResourcePosId != 0)
                .Select(g => (g.BelposId, g.PosId, g.ResourcePosId))
                .ToHashSet();

            var bookedPositions = grouped
                .Select(g => g.BelposId)
                .ToHashSet();

            // reset unbooked
            foreach (var r in routings.Where(r => !bookedOperations.Contains((r.LineNumber, r.PosId)) &&
                                                  (r.ReceiptCount != 0 || r.WorkTime != 0 || r.ActualTime != null ||
                                                   r.GoodQuantity != 0 || r.ScrapQuantityActual != 0 ||
                                                   r.GoodQuantityRu != 0 || r.ScrapQuantityActualRu != 0)))
            {
                r.ActualTime = null;
                r.ReceiptCount = 0;
                r.WorkTime = 0;
                r.GoodQuantity = 0;
                r.ScrapQuantityActual = 0;
                r.GoodQuantityRu = 0;
                r.ScrapQuantityActualRu = 0;
            }

            // A tool counts as booked when any tool group on its line has a resource position
            // equal to the tool's id. The group's operation id is not checked.
            foreach (var t in tuPas.Where(t => !bookedTools.Any(b => b.BelposId == t.LineNumber && b.ResourcePosId == t.PosId) &&
                                               (t.ReceiptCount != 0 || t.WorkTime != 0 || t.GoodQuantity != 0 ||
                                                t.ScrapQuantityActual != 0 || t.GoodQuantityRu != 0 ||
                                                t.ScrapQuantityActualRu != 0)))
            {
                t.ReceiptCount = 0;
                t.WorkTime = 0;
                t.GoodQuantity = 0;
                t.ScrapQuantityActual = 0;
                t.GoodQuantityRu = 0;
                t.ScrapQuantityActualRu = 0;
            }

            // Lines with no groups at all are cleared.
            foreach (var p in positions.Where(p => !bookedPositions.Contains(p.LineNumber) &&
                                                   (p.ReceiptCount != 0 || p.WorkTime != 0 || p.IstZeit != null)))
            {
                p.IstZeit = null;
                p.ReceiptCount = 0;
                p.WorkTime = 0;
            }


            if (workOrder != null)
            {
                // The guard avoids calling Max on an empty list. With no time records, the
                // header's actual time becomes null, and the count and work time become 0, because
                // Sum of an empty sequence is 0.
                workOrder.IstZeit = grouped.Count != 0 ? grouped.Max(g => g.LastTime) : null;
                workOrder.ReceiptCount = grouped.Sum(g => g.Count);
                workOrder.Worktime = grouped.Sum(g => g.WorkTime);
            }
            
            // Persists the routing, tool, position and header changes in one call.
            await beasContext.SaveChangesAsync(ct);
        }
    }
}
