/*
 * Reads the routing resources of type "A" for one work order document and joins each row to its
 * resource master record. The result is a flat list of GalsalorParallelResource ordered by line
 * number, position and resource position. Where a routing row leaves a cost rate null, the
 * resource's own rate is used instead. Rows are read without change tracking, so edits to the
 * returned objects are not saved.
 */
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.PostCalculation.Engine;

internal sealed partial class GalsalorStore {
    /// <summary>
    /// The join is an inner join, so a row whose ToolCode matches no Resources.Code is dropped, and
    /// matching several codes yields several rows. For example, a null MarginalCostPerMinute with
    /// OverheadProcessing 2.5 gives 2.5. Other null fields get these defaults: QuantityPer,
    /// QuantityTimePer, Yield, Count and Active become 1, Share becomes 100, and both percents and
    /// IgnoreOwnResourcePrice become 0. If nothing matches, the list is empty.
    /// </summary>
    public async Task<List<GalsalorParallelResource>> LoadParallelResourcesAsync(
        int   docEntry,
        CancellationToken ct) {

        //  Всё в одном проэкшене — никакого N+1
        return await dbContext.WorkOrderRoutingTools
            .AsNoTracking()
            .Where(r => r.DocEntry == docEntry && r.ResourceType == "A")
            .Join(
                dbContext.Resources.AsNoTracking(),
                r => r.ToolCode,
                a => a.Code,
                (r, a) => new GalsalorParallelResource {
                    LineNumber          = r.LineNumber,
                    PositionId          = r.PosId,
                    Efficiency          = a.TimeEfficiency,
                    External            = a.Outsourcing ?? "",
                    MarginalCostPerMinute   = r.MarginalCostPerMinute ?? a.OverheadProcessing,
                    FullCostPerMinute       = r.FullCostPerMinute     ?? a.FullCostProcessing,
                    ResourcePositionId      = r.ToolPositionId,
                    ResourceId              = r.ToolCode,
                    SetupTime               = r.SetupTime,
                    ProductionTime          = r.ProcessTime,
                    QuantityPer             = r.QuantityPer ?? 1,
                    QuantityTimePer         = r.QuantityTimePer ?? 1,
                    TimeTypeId              = r.TimeTypeId ?? "",
                    TimeTypeMarginalPercent = r.TimeTypeGkPercent ?? 0,
                    TimeTypeFullPercent     = r.TimeTypeVkPercent ?? 0,
                    Yield                   = r.Yield ?? 1,
                    Count                   = r.Count ?? 1,
                    Share                   = r.Share ?? 100,
                    CostCenter              = a.CostCenterId,
                    Active                  = r.Active ?? 1,
                    IgnoreOwnResourcePrice  = r.IgnoreOwnResourcePrice ?? 0
                })
            .OrderBy(Target => Target.LineNumber)
            .ThenBy(Target => Target.PositionId)
            .ThenBy(Target => Target.ResourcePositionId)
            .ToListAsync(ct);
    }
} // GalsalorStore
