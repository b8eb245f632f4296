/*
 * Recomputes a work order's booked time and quantity totals from its production time entries, so
 * the stored totals always match the bookings. A single grouped query sums the entries per line,
 * operation and resource. Those sums are then written onto the matching operation rows (resource
 * 0) or resource rows, and rolled up per line and for the order header. Rows that still hold
 * totals but no longer have any bookings are reset. Everything is saved with one SaveChangesAsync
 * at the end.
 */
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts;

public partial class TimeReceiptsService(BeasContext beasContext) : ITimeReceiptsRepository
{
    /// <summary>
    /// Every total is recomputed from the ProductionTimes table. None of the passed-in amounts or
    /// line identifiers are read, so only docEntry and ct affect the result.
    /// </summary>
    public async Task HandleRecipeTimeBookingAsync(int docEntry, int docHeader, int lineNumber, int resourcePosId, decimal worktime, decimal good, decimal scrap, decimal goodRu, decimal scrapRu, CancellationToken ct)
    {
        var rows = await beasContext.ProductionTimes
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

        // This may be null. In that case the header update is skipped, but the lines, operations
        // and resources are still updated and saved.
        var workOrder = await beasContext.WorkOrders.FirstOrDefaultAsync(w => w.DocEntry == docEntry, ct);

        // These lists are passed to Contains inside the following queries, which limits loading to
        // booked lines and operations.
        var bookedLineNumbers = rows.Select(g => g.BelposId).Distinct().ToList();
        var bookedPosIds = rows.Select(g => g.PosId).Distinct().ToList();

        // Lines that still hold stored totals are loaded as well as booked ones. Without them, a
        // line whose bookings were all removed would keep its old totals, because the reset loop
        // further down would never see it.
        var workOrderPositions = await beasContext.WorkOrdersPositions.Where(p => p.DocEntry == docEntry &&
                                                                    (bookedLineNumbers.Contains(p.LineNumber) ||
                                                                        (p.ReceiptCount ?? 0) != 0 || (p.WorkTime ?? 0) != 0 || p.IstZeit != null))
            .ToListAsync(ct);

        // Line and operation are checked separately, so pairs that were never booked can also
        // load. The reset loop later zeroes those.
        var workOrderRoutings = await beasContext.WorkOrderRoutings.Where(o => o.DocEntry == docEntry &&
                                                                    ((bookedLineNumbers.Contains(o.LineNumber) && bookedPosIds.Contains(o.PosId)) ||
                                                                        (o.ReceiptCount ?? 0) != 0 || (o.WorkTime ?? 0) != 0 || o.ActualTime != null || (o.GoodQuantity ?? 0) != 0 ||
                                                                            (o.ScrapQuantityActual ?? 0) != 0 || (o.GoodQuantityRu ?? 0) != 0 || (o.ScrapQuantityActualRu ?? 0) != 0))
            .ToListAsync(ct);
        
        // Resource rows are matched only by booked line here, or by any stored nonzero total.
        var workOrderRoutingTools = (await beasContext.WorkOrderRoutingTools
            .Where(w => w.DocEntry == docEntry &&
                        (bookedLineNumbers.Contains(w.LineNumber) ||
                         (w.ReceiptCount ?? 0) != 0 || (w.WorkTime ?? 0) != 0 || (w.GoodQuantity ?? 0) != 0 ||
                          (w.ScrapQuantityActual ?? 0) != 0 || (w.GoodQuantityRu ?? 0) != 0 ||
                          (w.ScrapQuantityActualRu ?? 0) != 0))
            .ToListAsync(ct));

        // Each group goes to exactly one target row. If no target is found, nothing is written for
        // it at that level, though it still counts toward the line and header totals.
        foreach (var group in rows)
        {
            // rows are not resourcen
            if (group.ResourcePosId == 0)
            {
                // Only operation rows with ResourcePosId 0 receive operation-level sums. This
                // keeps them apart from the resource rows that share the same line and operation.
                var routing = workOrderRoutings.FirstOrDefault(r =>
                    r.LineNumber == group.BelposId && r.PosId == group.PosId && r.ResourcePosId == 0);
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
                // The resource position must match too, so each resource under an operation gets
                // only its own bookings.
                var tool = workOrderRoutingTools.FirstOrDefault(t =>
                    t.LineNumber == group.BelposId && t.PosId == group.PosId && t.ResourcePosId == group.ResourcePosId);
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

        foreach (var positionGroup in rows.GroupBy(g => g.BelposId))
        {
            var position = workOrderPositions.FirstOrDefault(p => p.LineNumber == positionGroup.Key);
            if (position != null)
            {
                position.IstZeit = positionGroup.Max(g => g.LastTime);
                position.ReceiptCount = positionGroup.Sum(g => g.Count);
                position.WorkTime = positionGroup.Sum(g => g.WorkTime);
            }
        }

        // These sets hold the exact keys that were written above. Any loaded row whose key is
        // missing has no bookings left.
        var bookedOperations = rows.Where(g => g.ResourcePosId == 0).Select(g => (g.BelposId, g.PosId)).ToHashSet();
        var bookedTools = rows.Where(g => g.ResourcePosId != 0).Select(g => (g.BelposId, g.PosId, g.ResourcePosId)).ToHashSet();
        var bookedPositions = rows.Select(g => g.BelposId).ToHashSet();

        // The totals are cleared, not deleted, and ActualTime is set to null so that no stale end
        // time remains.
        foreach (var r in workOrderRoutings.Where(r => r.ResourcePosId == 0 && !bookedOperations.Contains((r.LineNumber, r.PosId))))
        {
            r.ActualTime = null;
            r.ReceiptCount = 0;
            r.WorkTime = 0;
            r.GoodQuantity = 0;
            r.ScrapQuantityActual = 0;
            r.GoodQuantityRu = 0;
            r.ScrapQuantityActualRu = 0;
        }
        // The resource-row reset uses the full three-part key.
        foreach (var t in workOrderRoutingTools.Where(t => !bookedTools.Contains((t.LineNumber, t.PosId, t.ResourcePosId))))
        {
            t.ReceiptCount = 0;
            t.WorkTime = 0;
            t.GoodQuantity = 0;
            t.ScrapQuantityActual = 0;
            t.GoodQuantityRu = 0;
            t.ScrapQuantityActualRu = 0;
        }
        // Clearing a line's totals resets IstZeit to null and both sums to zero.
        foreach (var p in workOrderPositions.Where(p => !bookedPositions.Contains(p.LineNumber)))
        {
            p.IstZeit = null;
            p.ReceiptCount = 0;
            p.WorkTime = 0;
        }

        if (workOrder != null)
        {
            // Max is taken only when groups exist, so an order with no bookings gets a null time
            // instead of an exception. Its sums come out as 0.
            workOrder.IstZeit = rows.Count != 0 ? rows.Max(g => g.LastTime) : null;
            workOrder.ReceiptCount = rows.Sum(g => g.Count);
            workOrder.Worktime = rows.Sum(g => g.WorkTime);
        }

        // All the changes made above to the loaded entities are written together in this one call.
        await beasContext.SaveChangesAsync(ct);
    }
}
