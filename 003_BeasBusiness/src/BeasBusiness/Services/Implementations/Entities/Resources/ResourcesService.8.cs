/*
 * Updates one existing resource, found by its code, from a DTO and returns the saved state. It
 * validates the DTO and blocks deactivation while the resource is on open work orders. It then
 * copies the DTO fields onto the tracked row, saves, and stores consumables. Next it has the
 * calendar service regenerate and recompute this resource's calendar from today to the horizon
 * end. If the resource's group changed, the old group is re-aggregated. Every check that can throw
 * runs before the row is changed, and the calendar work runs only after the save.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using BeasBusiness.Mappings.Entities.Resource;

namespace BeasBusiness.Services.Implementations.Entities.Resources;

public partial class ResourcesService : IResourcesRepository
{
    /// <summary>
    /// code selects the row and is never reassigned; currentUser becomes ModifiedUser and is passed
    /// to the consumable and calendar calls.
    /// </summary>
    public async Task<ResourceDto> UpdateResourceAsync(string code, ResourceDto dto, string currentUser)
    {
        // Validate the resource and its placeholder invariants before any UPDATE runs.
        ResourceMapper.FromDtoToDomain(dto).Validate(false);
        // Awaited before the row is loaded, so a failing invariant throws before any entity is
        // touched.
        await ValidatePlaceholderInvariantsAsync(dto, code);

        // The row is changed in place, and SaveChangesAsync later persists those assignments
        // through the context's tracking.
        var row = await beasContext.Resources.FirstOrDefaultAsync(x => x.Code == code)
            ?? throw new KeyNotFoundException($"Resource with code '{code}' not found.");

        // Captured before Group is overwritten below, and trimmed so that, for example, "A " and
        // "A" count as the same group in the comparison further down.
        var priorGroup = row.Group?.Trim();

        // Only an active-to-inactive change is checked: a row already "N" skips the query, and a
        // null Active on the row counts as active.
        if (row.Active != "N" && dto.Active == "N")
        {
            // A routing blocks deactivation only if it is open and a matching position with the
            // same DocEntry and LineNumber is also open.
            var hasOpenOrder = await beasContext.WorkOrderRoutings.AnyAsync(o =>
                o.ResourceId == code &&
                o.Closed == false &&
                beasContext.WorkOrdersPositions.Any(p =>
                    p.DocEntry == o.DocEntry &&
                    p.LineNumber == o.LineNumber &&
                    p.Closed == false));

            if (hasOpenOrder)
            {
                throw new InvalidOperationException($"Resource '{code}' cannot be deactivated because it is assigned to open work orders.");
            }
        }

        // Re-pack the per-language Documents collection into the legacy text column before copying
        // the rest of the DTO onto the row.
        if (dto.DocumentEntries != null)
            dto.Documents = ResourceDocumentsCodec.Serialize(dto.DocumentEntries);

        // Every field is overwritten, nulls included, so callers must send the whole resource, not
        // a partial patch.
        row.Description = dto.Description;
        row.ResourceType = dto.ResourceType;
        row.CostCenterId = dto.CostCenterId;
        row.ProcessingTimePercent = dto.ProcessingTimePercent;
        row.SetupTimePercent = dto.SetupTimePercent;
        row.FullCostProcessing = dto.FullCostProcessing;
        row.OverheadProcessing = dto.OverheadProcessing;
        row.FullCostSetup = dto.FullCostSetup;
        row.OverheadSetup = dto.OverheadSetup;
        row.CapacityHoursPerDay = dto.CapacityHoursPerDay;
        row.MachinePersonCount = dto.MachinePersonCount;
        row.TimeEfficiency = dto.TimeEfficiency;
        row.Group = dto.Group;
        row.ResponsiblePerson = dto.ResponsiblePerson;
        row.Location = dto.Location;
        row.MarginalDirectLabor = dto.MarginalDirectLabor;
        row.MarginalIndirectLabor = dto.MarginalIndirectLabor;
        row.MarginalOtherLabor = dto.MarginalOtherLabor;
        row.MarginalDepreciationLabor = dto.MarginalDepreciationLabor;
        row.MarginalAllocationLabor = dto.MarginalAllocationLabor;
        row.FixedDirectLabor = dto.FixedDirectLabor;
        row.FixedIndirectLabor = dto.FixedIndirectLabor;
        row.FixedOtherLabor = dto.FixedOtherLabor;
        row.FixedDepreciationLabor = dto.FixedDepreciationLabor;
        row.FixedAllocationLabor = dto.FixedAllocationLabor;
        row.CostExtended = dto.CostExtended;
        row.ProcessingFullCost = dto.ProcessingFullCost;
        row.ProcessingOverhead = dto.ProcessingOverhead;
        row.ProcessingTimeTypeId = dto.ProcessingTimeTypeId;
        row.SetupTimeTypeId = dto.SetupTimeTypeId;
        row.PostProcessingFullCost = dto.PostProcessingFullCost;
        row.PostProcessingOverhead = dto.PostProcessingOverhead;
        row.PostProcessingTimeTypeId = dto.PostProcessingTimeTypeId;
        row.AuxiliaryFullCost = dto.AuxiliaryFullCost;
        row.AuxiliaryOverhead = dto.AuxiliaryOverhead;
        row.AuxiliaryTimeTypeId = dto.AuxiliaryTimeTypeId;
        row.PersonalCostActive = dto.PersonalCostActive;
        row.PersonalCostOverhead = dto.PersonalCostOverhead;
        row.PersonalCostFullCost = dto.PersonalCostFullCost;
        row.PersonalTimeTypeId = dto.PersonalTimeTypeId;
        row.CostValidFrom = dto.CostValidFrom;
        row.Outsourcing = dto.Outsourcing;
        row.TransitionTime = dto.TransitionTime;
        row.IsGroupResource = dto.IsGroupResource;
        row.CapacityCheckLimit = dto.CapacityCheckLimit;
        row.PoolLimit = dto.PoolLimit;
        row.MultiOrderOperation = dto.MultiOrderOperation;
        row.SingleUser = dto.SingleUser;
        row.SameStartEndTime = dto.SameStartEndTime;
        row.PreamblerId = dto.PreamblerId;
        row.Image1 = dto.Image1;
        row.Image2 = dto.Image2;
        row.Image3 = dto.Image3;
        // Holds the re-packed text when DocumentEntries was sent; otherwise the DTO's raw
        // Documents string is stored as is.
        row.Documents = dto.Documents;
        row.MinLotSize = dto.MinLotSize;
        row.MaxLotSize = dto.MaxLotSize;
        row.ApsView = dto.ApsView;
        row.CapacityPlanning = dto.CapacityPlanning;
        row.ColorId = dto.ColorId;
        row.OptimizedSort = dto.OptimizedSort;
        row.OptimizedId = dto.OptimizedId;
        row.Active = dto.Active;
        row.NotDivideTime = dto.NotDivideTime;
        row.BitmapId = dto.BitmapId;
        row.LayerPlan = dto.LayerPlan;
        row.BranchId = dto.BranchId;
        row.BranchName = dto.BranchName;
        row.UDF1 = dto.UDF1;
        row.UDF2 = dto.UDF2;
        row.UDF3 = dto.UDF3;
        row.UDF4 = dto.UDF4;
        row.UDF5 = dto.UDF5;
        row.UDF6 = dto.UDF6;
        row.UDF7 = dto.UDF7;
        row.UDF8 = dto.UDF8;
        row.UDF9 = dto.UDF9;
        row.UDF10 = dto.UDF10;
        row.UDF11 = dto.UDF11;
        row.UDF12 = dto.UDF12;
        row.UDF13 = dto.UDF13;
        row.UDF14 = dto.UDF14;
        row.UDF15 = dto.UDF15;
        row.Remark = dto.Remark;
        row.PurchaseOrderWarehouse = dto.PurchaseOrderWarehouse;
        row.WmsProductionLine = dto.WmsProductionLine;
        // Local server time, not UTC.
        row.ModifiedTimestamp = DateTime.Now;
        row.ModifiedUser = currentUser;

        // Runs before the consumable and calendar steps, so they see the updated row in the
        // database.
        await beasContext.SaveChangesAsync();

        // ModifiedTimestamp was just assigned, so the consumables get the same timestamp as the
        // resource row.
        await SaveConsumablesAsync(code, dto.Consumables, currentUser, row.ModifiedTimestamp ?? DateTime.Now);

        // Regenerate the capacity calendar from today up to the planning horizon.
        var today = DateTime.Now.Date;
        // today has its time stripped; for example, 14:30 becomes midnight of the same day.
        var horizonEnd = await calendarService.GetHorizonEndAsync(today);
        await calendarService.RegenerateAsync(code, today, horizonEnd, currentUser, true);

        // Runs after regeneration, so it works on the freshly built calendar.
        await calendarService.RecomputeAsync(code, currentUser);

        // Re-aggregate the previous group's total when the resource has left that group.
        var newGroup = row.Group?.Trim();
        // Example: a prior group "A " trims to "A". A new group "A" skips re-aggregation, while
        // "B" or null triggers it. An empty prior group never does.
        if (!string.IsNullOrEmpty(priorGroup) && priorGroup != newGroup)
        {
            await calendarService.AggregateGroupAsync(priorGroup, today, horizonEnd);
        }

        // The returned DTO is built from the saved row, not echoed from the input, and the mapping
        // expression is compiled on every call.
        var dbDto = ResourceMapper.FromDbToDto.Compile().Invoke(row);
        dbDto.DocumentEntries = ResourceDocumentsCodec.Parse(dbDto.Documents);
        // Consumables are reloaded from storage rather than copied from dto.Consumables.
        dbDto.Consumables = await LoadConsumablesAsync(code);
        return dbDto;
    }
}
