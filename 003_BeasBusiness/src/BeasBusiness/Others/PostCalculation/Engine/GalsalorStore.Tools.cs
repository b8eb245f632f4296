using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.PostCalculation.Engine;

internal sealed partial class GalsalorStore
{
    /// <summary>
    /// Returns the active routing lines of resource type "W" for one work order, each mapped to a
    /// GalsalorTool. An unknown docEntry, or an order with no such lines, yields an empty list. The
    /// query is read-only and untracked, so changes to the returned objects are never saved.
    /// </summary>
    public async Task<List<GalsalorTool>> LoadToolsAsync(int docEntry, CancellationToken ct)
    {
        // A null or zero TimeCostTimePer becomes 1, so it can safely serve as a divisor later: 0
        // or null gives 1, while 60 stays 60. A null Description becomes an empty string, and
        // other nullable columns pass through unchanged.
        return await dbContext.WorkOrderRoutingTools
            .AsNoTracking()
            .Where(t => t.DocEntry == docEntry
                        && t.ResourceType == "W"
                        && t.Active != 0)
            .Select(t => new GalsalorTool
            {
                LineNumber = t.LineNumber,
                PositionId = t.PosId,
                ToolId = t.ToolCode,
                QuantityPer = t.QuantityPer,
                ToolPositionId = t.ToolPositionId,
                Description = t.Description ?? "",
                CostPer = t.CostPer,
                OperatingLife = t.OperatingDuration,
                Cost = t.CostCenter,
                CostTimeTypeId = t.KTimeTypeId,
                CostTimeTypeMarginalPercent = t.KTimeTypeGkPercent,
                CostTimeTypeFullPercent = t.KTimeTypeVkPercent,
                MaintenancePer = t.MaintenanceCostPer,
                MaintenanceCost = t.MaintenanceCost,
                MaintenanceTimeTypeId = t.WTimeTypeId,
                OperatingTime = t.OperatingTime,
                TimeCostMarginal = t.TimeCostGk,
                TimeCostPer = (t.TimeCostTimePer ?? 0) == 0 ? 1 : t.TimeCostTimePer,
                TimeCostFull = t.TimeCostVk,
                MaintenanceTimeTypeMarginalPercent = t.WTimeTypeGkPercent,
                MaintenanceTimeTypeFullPercent = t.WTimeTypeVkPercent
            })
            .ToListAsync(ct);
    }
}
