/*
 * Updates an existing resource, found by its code, from a DTO and returns the updated resource
 * rebuilt from the stored row. It validates the mapped domain object and the placeholder rules,
 * refuses to deactivate a resource still used by open work-order routings, and copies every
 * editable field onto the tracked entity. It then passes the entity's code, consumables, user and
 * timestamp to SaveRecordWithConsumablesAsync. After that it regenerates and recomputes the
 * resource's calendar from today to the horizon end, and re-aggregates the previous group if the
 * group changed. The old group must be captured, and Documents serialized, before the field copy
 * overwrites them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.Resource;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Implementations.Entities.Resources.ResourceDocuments;
using BeasBusiness.Mappings.Entities.Resource;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using Microsoft.EntityFrameworkCore;
namespace BeasBusiness.Services.Implementations.Entities.Resources;

/// <summary>
/// BusinessService implementation for the Resource entity.
/// </summary>
public partial class ResourcesService : IResourcesRepository
{
    // ── UPDATE ──────────────────────────────────────────────────────
    public async Task<ResourceDto> UpdateAsync(string code, ResourceDto dto, string currentUser)
    {
        // Both validation steps run before the database is read, so invalid input throws without
        // loading or changing any row.
        var domain = ResourceMapper.FromDtoToDomain(dto);
        domain.Validate(false);

        await ValidatePlaceholderInvariantsAsync(dto, code);

        // The lookup is an exact match on Code; no match throws EntityNotFoundException before
        // anything is modified.
        var resource = await beasContext.Resources
            .FirstOrDefaultAsync(x => x.Code == code)
            ?? throw new EntityNotFoundException("RESOURCE", code);

        // Remember the previous Resource Group so its aggregated calendar
        // slice can be refreshed when the resource moves to another group.
        var oldGroup = resource.Group?.Trim();

        // A resource cannot be deactivated (Active = "N") while it is
        // assigned to an open routing of an open work-order position.
        if (resource.Active != "N" && dto.Active == "N")
        {
            // The query only runs when Active changes from something other than "N" to "N". A
            // resource that is already inactive, or stays active, skips it. A routing counts only
            // if it is open and its matching position (same DocEntry and LineNumber) is also open.
            // For example, an open routing under a closed position does not block deactivation.
            bool inUseByOpenWorkOrders = await beasContext.WorkOrderRoutings
                .AnyAsync(o => o.ResourceId == code
                            && o.Closed == false
                            && beasContext.WorkOrdersPositions.Any(p =>
                                   p.DocEntry == o.DocEntry
                                && p.LineNumber == o.LineNumber
                                && p.Closed == false));

            if (inUseByOpenWorkOrders)
                throw new InvalidOperationException(
                    $"Resource '{code}' cannot be deactivated because it is assigned to open work orders.");
        }

        // Serialize transient list editors back to their DB storage format.
        if (dto.DocumentEntries != null)
            dto.Documents = ResourceDocumentsCodec.Serialize(dto.DocumentEntries);

        // Every field is overwritten from the DTO with no partial-update logic, so a null or
        // default value in the DTO replaces the stored value.
        resource.Description = dto.Description;
        resource.ResourceType = dto.ResourceType;
        resource.CostCenterId = dto.CostCenterId;
        resource.ProcessingTimePercent = dto.ProcessingTimePercent;
        resource.SetupTimePercent = dto.SetupTimePercent;
        resource.FullCostProcessing = dto.FullCostProcessing;
        resource.OverheadProcessing = dto.OverheadProcessing;
        resource.FullCostSetup = dto.FullCostSetup;
        resource.OverheadSetup = dto.OverheadSetup;
        resource.CapacityHoursPerDay = dto.CapacityHoursPerDay;
        resource.MachinePersonCount = dto.MachinePersonCount;
        resource.TimeEfficiency = dto.TimeEfficiency;
        resource.Group = dto.Group;
        resource.ResponsiblePerson = dto.ResponsiblePerson;
        resource.Location = dto.Location;
        resource.MarginalDirectLabor = dto.MarginalDirectLabor;
        resource.MarginalIndirectLabor = dto.MarginalIndirectLabor;
        resource.MarginalOtherLabor = dto.MarginalOtherLabor;
        resource.MarginalDepreciationLabor = dto.MarginalDepreciationLabor;
        resource.MarginalAllocationLabor = dto.MarginalAllocationLabor;
        resource.FixedDirectLabor = dto.FixedDirectLabor;
        resource.FixedIndirectLabor = dto.FixedIndirectLabor;
        resource.FixedOtherLabor = dto.FixedOtherLabor;
        resource.FixedDepreciationLabor = dto.FixedDepreciationLabor;
        resource.FixedAllocationLabor = dto.FixedAllocationLabor;
        resource.CostExtended = dto.CostExtended;
        resource.ProcessingFullCost = dto.ProcessingFullCost;
        resource.ProcessingOverhead = dto.ProcessingOverhead;
        resource.ProcessingTimeTypeId = dto.ProcessingTimeTypeId;
        resource.SetupTimeTypeId = dto.SetupTimeTypeId;
        resource.PostProcessingFullCost = dto.PostProcessingFullCost;
        resource.PostProcessingOverhead = dto.PostProcessingOverhead;
        resource.PostProcessingTimeTypeId = dto.PostProcessingTimeTypeId;
        resource.AuxiliaryFullCost = dto.AuxiliaryFullCost;
        resource.AuxiliaryOverhead = dto.AuxiliaryOverhead;
        resource.AuxiliaryTimeTypeId = dto.AuxiliaryTimeTypeId;
        resource.PersonalCostActive = dto.PersonalCostActive;
        resource.PersonalCostOverhead = dto.PersonalCostOverhead;
        resource.PersonalCostFullCost = dto.PersonalCostFullCost;
        resource.PersonalTimeTypeId = dto.PersonalTimeTypeId;
        resource.CostValidFrom = dto.CostValidFrom;
        resource.Outsourcing = dto.Outsourcing;
        resource.TransitionTime = dto.TransitionTime;
        resource.IsGroupResource = dto.IsGroupResource;
        resource.CapacityCheckLimit = dto.CapacityCheckLimit;
        resource.PoolLimit = dto.PoolLimit;
        resource.MultiOrderOperation = dto.MultiOrderOperation;
        resource.SingleUser = dto.SingleUser;
        resource.SameStartEndTime = dto.SameStartEndTime;
        resource.PreamblerId = dto.PreamblerId;
        resource.Image1 = dto.Image1;
        resource.Image2 = dto.Image2;
        resource.Image3 = dto.Image3;
        // This holds the freshly serialized string when DocumentEntries was supplied; otherwise it
        // holds whatever raw Documents string the DTO carried.
        resource.Documents = dto.Documents;
        resource.MinLotSize = dto.MinLotSize;
        resource.MaxLotSize = dto.MaxLotSize;
        resource.ApsView = dto.ApsView;
        resource.CapacityPlanning = dto.CapacityPlanning;
        resource.ColorId = dto.ColorId;
        resource.OptimizedSort = dto.OptimizedSort;
        resource.OptimizedId = dto.OptimizedId;
        // Active is only assigned after the open-work-order check above has passed.
        resource.Active = dto.Active;
        resource.NotDivideTime = dto.NotDivideTime;
        resource.BitmapId = dto.BitmapId;
        resource.LayerPlan = dto.LayerPlan;
        resource.BranchId = dto.BranchId;
        resource.BranchName = dto.BranchName;
        resource.UDF1 = dto.UDF1;
        resource.UDF2 = dto.UDF2;
        resource.UDF3 = dto.UDF3;
        resource.UDF4 = dto.UDF4;
        resource.UDF5 = dto.UDF5;
        resource.UDF6 = dto.UDF6;
        resource.UDF7 = dto.UDF7;
        resource.UDF8 = dto.UDF8;
        resource.UDF9 = dto.UDF9;
        resource.UDF10 = dto.UDF10;
        resource.UDF11 = dto.UDF11;
        resource.UDF12 = dto.UDF12;
        resource.UDF13 = dto.UDF13;
        resource.UDF14 = dto.UDF14;
        resource.UDF15 = dto.UDF15;
        resource.Remark = dto.Remark;
        resource.PurchaseOrderWarehouse = dto.PurchaseOrderWarehouse;
        resource.WmsProductionLine = dto.WmsProductionLine;

        // DateTime.Now is local time. The same value is passed on below, so the consumables save
        // gets the resource's modification timestamp.
        resource.ModifiedTimestamp = DateTime.Now;
        resource.ModifiedUser = currentUser;

        await SaveRecordWithConsumablesAsync(code, dto.Consumables, currentUser, resource.ModifiedTimestamp ?? DateTime.Now);

        // Editing a resource regenerates and recomputes its calendar and,
        // when the Resource Group changed, re-aggregates the old group.
        var today = DateTime.Now.Date;
        // today has its time part stripped, so regeneration starts at the beginning of the current
        // day.
        var horizonEnd = await calendarService.GetHorizonEndAsync(today);
        await calendarService.RegenerateAsync(code, today, horizonEnd, currentUser, true);
        await calendarService.RecomputeAsync(code, currentUser);
        // Both group names are trimmed, so a difference only in surrounding whitespace, such as "A
        // " versus "A", is not treated as a move.
        var newGroup = resource.Group?.Trim();
        // Nothing is re-aggregated when the old group was null or empty. This step aggregates only
        // the old group, over the same today-to-horizon range used for regeneration.
        if (!string.IsNullOrEmpty(oldGroup) && oldGroup != newGroup)
            await calendarService.AggregateGroupAsync(oldGroup, today, horizonEnd);

        // The result is mapped from the updated entity rather than echoed from the incoming DTO,
        // so it reflects what was assigned to the row.
        var result = ExpressionCompileCache.CompileCached(ResourceMapper.FromDbToDto).Invoke(resource);

        // The entries are re-parsed from the stored Documents string, then passed with
        // sapAttachments to ResourceDocumentAvailability.ApplyAsync.
        result.DocumentEntries = ResourceDocumentsCodec.Parse(result.Documents);
        await ResourceDocumentAvailability.ApplyAsync(result.DocumentEntries, sapAttachments);

        // Consumables are loaded again by code instead of being copied from dto.Consumables.
        result.Consumables = await LoadConsumablesAsync(code);

        return result;
    }

}
