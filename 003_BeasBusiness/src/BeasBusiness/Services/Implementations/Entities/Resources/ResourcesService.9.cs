/*
 * Reads and writes resource master rows through Entity Framework and keeps their dependent data in
 * step: consumable rows, copied transit times, and the capacity calendar handled by the injected
 * calendar service. Create and update validate first, then save the resource row, then save
 * consumables in a second save, and only then regenerate the calendar from today to the horizon
 * end. Delete refuses the request while routings, operations, time stamps or tool links still use
 * the code, then removes the dependent rows and the resource in one save and re-aggregates the
 * group afterwards. The recalc entry points rerun the calendar for existing codes.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.Resource.TransitTime;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources
{
    public partial class ResourcesService : IResourcesRepository
    {
        /// <summary>
        /// Shared by every method of this class; tracked entities loaded here (update, delete,
        /// recalc) are saved through this same context.
        /// </summary>
        private readonly BeasDbContext beasContext;
        /// <summary>
        /// Receives every calendar call here: RegenerateAsync and RecomputeAsync per resource,
        /// AggregateGroupAsync per group, and GetHorizonEndAsync to find where each window ends.
        /// </summary>
        private readonly IBeasResourceCalendarService calendarService;

        public ResourcesService(BeasDbContext beasContext, IBeasResourceCalendarService calendarService)
        {
            this.beasContext = beasContext;
            this.calendarService = calendarService;
        }

        /// <summary>
        /// Returns null when no row matches. The match is exact, so a code with extra spaces does
        /// not find a stored trimmed code.
        /// </summary>
        public async Task<ResourceDto?> GetByKeyAsync(string code)
        {
            // AsNoTracking is used because the entity is only read and mapped here, never saved.
            var dbEntity = await beasContext.Resources.AsNoTracking().FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity == null)
            {
                return null;
            }

            // The mapping expression is compiled and invoked on each call. The parsed document
            // list and the consumables are then filled in separately, because the mapper only
            // copies the raw Documents string.
            var dto = ResourceMapper.FromDbToDto.Compile().Invoke(dbEntity);
            dto.DocumentEntries = ResourceDocumentsCodec.Parse(dto.Documents);
            dto.Consumables = await LoadConsumablesAsync(code);
            return dto;
        }

        /// <summary>
        /// Loads all <c>BEAS_MAT</c> rows for an Arbeitsplatz.
        /// </summary>
        private async Task<List<ResourceConsumableDto>> LoadConsumablesAsync(string aplatzId)
        {
            // Queries by the exact AplatzId passed in. Callers in this class pass the trimmed
            // resource code.
            var rows = await beasContext.ResourceConsumables
                .AsNoTracking()
                .Where(c => c.AplatzId == aplatzId)
                .OrderBy(c => c.Id)
                .ToListAsync();
            // An empty list, never null, is returned when the resource has no consumables.
            return rows.Select(ResourceMapper.ToConsumableDto).ToList();
        }

        /// <summary>
        /// Replaces the resource's <c>BEAS_MAT</c> consumable list by a delete-then-insert pass.
        /// <c>consumables</c> <c>null</c> leaves the table untouched (older clients).
        /// </summary>
        private async Task SaveConsumablesAsync(
            string aplatzId,
            List<ResourceConsumableDto>? consumables,
            string currentUser,
            DateTime now)
        {
            // Null means the caller sent no consumables, so nothing happens. An empty list is
            // different: it deletes every existing row and inserts none.
            if (consumables == null)
            {
                return;
            }

            // These rows are loaded tracked, unlike LoadConsumablesAsync, because RemoveRange
            // needs tracked entities to issue the deletes.
            var existing = await beasContext.ResourceConsumables
                .Where(c => c.AplatzId == aplatzId)
                .ToListAsync();

            if (existing.Count > 0)
            {
                beasContext.ResourceConsumables.RemoveRange(existing);
            }

            // Every row is recreated, so CreatedTimestamp and CreatedUser of all consumables
            // become now and currentUser on each save, even for items that were unchanged.
            // Duplicate ItemCodes in the list are inserted as separate rows.
            foreach (var c in consumables)
            {
                beasContext.ResourceConsumables.Add(new ResourceConsumableDB
                {
                    AplatzId = aplatzId,
                    ItemCode = c.ItemCode,
                    Info = c.Info,
                    CreatedTimestamp = now,
                    CreatedUser = currentUser,
                    ModifiedTimestamp = now,
                    ModifiedUser = currentUser,
                });
            }

            // The deletes and inserts go out in one SaveChangesAsync, so readers of this context
            // never see a half-replaced list. This save is separate from the resource row's own
            // save.
            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Business rules for a group-placeholder resource (IsGroupResource = J/Y): Group must be set after trimming,
        /// and at most one placeholder per Group is allowed. On create <c>excludeCode</c> is
        /// null; on update it is the code of the resource currently being edited.
        /// </summary>
        private async Task ValidatePlaceholderInvariantsAsync(ResourceDto dto, string? excludeCode = null)
        {
            // Only the exact strings "J" and "Y" mark a placeholder. Lowercase or padded values
            // skip every check below.
            var isPlaceholder = dto.IsGroupResource == "J" || dto.IsGroupResource == "Y";
            if (!isPlaceholder)
            {
                return;
            }

            // A null, empty or whitespace-only Group fails here, before any database query.
            if (string.IsNullOrWhiteSpace(dto.Group))
            {
                throw new ArgumentException("A group placeholder resource must have a Group assigned.");
            }

            // Example: dto.Group " G1 " becomes "G1", and the query compares "G1" against stored
            // Group values exactly as they are stored.
            var trimmedGroup = dto.Group.Trim();
            // On update, excludeCode is the route code, so the resource being edited does not
            // count against itself. Keeping or re-saving its own placeholder flag therefore
            // passes, while a second placeholder in the same group fails.
            var groupExists = await beasContext.Resources.AnyAsync(r =>
                r.Group == trimmedGroup
                && (r.IsGroupResource == "J" || r.IsGroupResource == "Y")
                && (excludeCode == null || r.Code != excludeCode));

            if (groupExists)
            {
                throw new InvalidOperationException($"Group '{trimmedGroup}' already has a placeholder resource. Only one placeholder is allowed per group.");
            }
        }

        public async Task<ResourceDto> CreateAsync(ResourceDto dto, string currentUser)
        {
            // Domain validation runs first, with requireCode true, so a missing code is rejected
            // before any database query.
            ResourceMapper.FromDtoToDomain(dto).Validate(requireCode: true);
            // The placeholder check runs before the duplicate-code check. A dto that fails both
            // reports the placeholder error.
            await ValidatePlaceholderInvariantsAsync(dto);

            // The code is trimmed once here and used for the duplicate check, the stored row and
            // the transit-time copies. For example, " R10 " is stored as "R10".
            var trimmedCode = dto.Code.Trim();
            if (await beasContext.Resources.AnyAsync(x => x.Code == trimmedCode))
            {
                throw new InvalidOperationException($"Resource '{trimmedCode}' already exists.");
            }

            // One timestamp value is shared by the resource, its transit copies and its
            // consumables, and it also sets the start day of the calendar window.
            var now = DateTime.Now;

            // When DocumentEntries is null, the raw Documents string from the dto is stored
            // unchanged.
            if (dto.DocumentEntries != null)
            {
                dto.Documents = ResourceDocumentsCodec.Serialize(dto.DocumentEntries);
            }

            // CreatedTimestamp/CreatedUser and ModifiedTimestamp/ModifiedUser are set from the
            // same now and user, so a new row starts with both pairs equal.
            var dbEntity = new ResourceDB
            {
                Code = trimmedCode,
                Description = dto.Description,
                ResourceType = dto.ResourceType,
                CostCenterId = dto.CostCenterId,
                ProcessingTimePercent = dto.ProcessingTimePercent,
                SetupTimePercent = dto.SetupTimePercent,
                FullCostProcessing = dto.FullCostProcessing,
                OverheadProcessing = dto.OverheadProcessing,
                FullCostSetup = dto.FullCostSetup,
                OverheadSetup = dto.OverheadSetup,
                CapacityHoursPerDay = dto.CapacityHoursPerDay,
                MachinePersonCount = dto.MachinePersonCount,
                TimeEfficiency = dto.TimeEfficiency,
                Group = dto.Group,
                ResponsiblePerson = dto.ResponsiblePerson,
                Location = dto.Location,
                MarginalDirectLabor = dto.MarginalDirectLabor,
                MarginalIndirectLabor = dto.MarginalIndirectLabor,
                MarginalOtherLabor = dto.MarginalOtherLabor,
                MarginalDepreciationLabor = dto.MarginalDepreciationLabor,
                MarginalAllocationLabor = dto.MarginalAllocationLabor,
                FixedDirectLabor = dto.FixedDirectLabor,
                FixedIndirectLabor = dto.FixedIndirectLabor,
                FixedOtherLabor = dto.FixedOtherLabor,
                FixedDepreciationLabor = dto.FixedDepreciationLabor,
                FixedAllocationLabor = dto.FixedAllocationLabor,
                CostExtended = dto.CostExtended,
                ProcessingFullCost = dto.ProcessingFullCost,
                ProcessingOverhead = dto.ProcessingOverhead,
                ProcessingTimeTypeId = dto.ProcessingTimeTypeId,
                SetupTimeTypeId = dto.SetupTimeTypeId,
                PostProcessingFullCost = dto.PostProcessingFullCost,
                PostProcessingOverhead = dto.PostProcessingOverhead,
                PostProcessingTimeTypeId = dto.PostProcessingTimeTypeId,
                AuxiliaryFullCost = dto.AuxiliaryFullCost,
                AuxiliaryOverhead = dto.AuxiliaryOverhead,
                AuxiliaryTimeTypeId = dto.AuxiliaryTimeTypeId,
                PersonalCostActive = dto.PersonalCostActive,
                PersonalCostOverhead = dto.PersonalCostOverhead,
                PersonalCostFullCost = dto.PersonalCostFullCost,
                PersonalTimeTypeId = dto.PersonalTimeTypeId,
                CostValidFrom = dto.CostValidFrom,
                Outsourcing = dto.Outsourcing,
                TransitionTime = dto.TransitionTime,
                IsGroupResource = dto.IsGroupResource,
                CapacityCheckLimit = dto.CapacityCheckLimit,
                PoolLimit = dto.PoolLimit,
                MultiOrderOperation = dto.MultiOrderOperation,
                SingleUser = dto.SingleUser,
                SameStartEndTime = dto.SameStartEndTime,
                PreamblerId = dto.PreamblerId,
                Image1 = dto.Image1,
                Image2 = dto.Image2,
                Image3 = dto.Image3,
                Documents = dto.Documents,
                MinLotSize = dto.MinLotSize,
                MaxLotSize = dto.MaxLotSize,
                ApsView = dto.ApsView,
                CapacityPlanning = dto.CapacityPlanning,
                ColorId = dto.ColorId,
                OptimizedSort = dto.OptimizedSort,
                OptimizedId = dto.OptimizedId,
                Active = dto.Active,
                NotDivideTime = dto.NotDivideTime,
                BitmapId = dto.BitmapId,
                LayerPlan = dto.LayerPlan,
                BranchId = dto.BranchId,
                BranchName = dto.BranchName,
                UDF1 = dto.UDF1,
                UDF2 = dto.UDF2,
                UDF3 = dto.UDF3,
                UDF4 = dto.UDF4,
                UDF5 = dto.UDF5,
                UDF6 = dto.UDF6,
                UDF7 = dto.UDF7,
                UDF8 = dto.UDF8,
                UDF9 = dto.UDF9,
                UDF10 = dto.UDF10,
                UDF11 = dto.UDF11,
                UDF12 = dto.UDF12,
                UDF13 = dto.UDF13,
                UDF14 = dto.UDF14,
                UDF15 = dto.UDF15,
                Remark = dto.Remark,
                PurchaseOrderWarehouse = dto.PurchaseOrderWarehouse,
                WmsProductionLine = dto.WmsProductionLine,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser,
            };

            // Add only stages the row. Nothing reaches the database until the SaveChangesAsync
            // below, which also saves the copied transit times.
            beasContext.Resources.Add(dbEntity);

            // Copy transit times from the source resource (SourceResourceId retagged to the new code).
            // Skipped silently when the source does not exist or has no rows.
            var copyFrom = dto.CopyTransitTimesFrom?.Trim();
            if (!string.IsNullOrEmpty(copyFrom))
            {
                // The source rows are read untracked, and new entities are added for them. This
                // keeps the source resource's transit times unchanged while the copies get the new
                // code as their SourceResourceId. Rows where the source is only the destination
                // are not copied.
                var sourceTransitTimes = await beasContext.TransitTimes
                    .AsNoTracking()
                    .Where(t => t.SourceResourceId == copyFrom)
                    .ToListAsync();

                foreach (var tt in sourceTransitTimes)
                {
                    beasContext.TransitTimes.Add(new TransitTimeDB
                    {
                        SourceResourceId = trimmedCode,
                        DestinationResourceId = tt.DestinationResourceId,
                        TransitTime = tt.TransitTime,
                        CreatedTimestamp = now,
                        CreatedUser = currentUser,
                        ModifiedTimestamp = now,
                        ModifiedUser = currentUser,
                    });
                }
            }

            // This is the first save. From here on the resource row exists, even if the consumable
            // or calendar steps below throw.
            await beasContext.SaveChangesAsync();

            // Consumables (BEAS_MAT). Separate table, own key, so it is persisted outside the resource
            // document; null leaves the table untouched (older clients).
            var aplatzId = dbEntity.Code.Trim();
            await SaveConsumablesAsync(aplatzId, dto.Consumables, currentUser, now);

            // Generate the new resource's calendar window only.
            var fromDate = now.Date;
            // Create passes markForRecompute true but makes no RecomputeAsync call, unlike update
            // and the recalc methods.
            await calendarService.RegenerateAsync(aplatzId, fromDate, await calendarService.GetHorizonEndAsync(fromDate), currentUser, markForRecompute: true);

            // The result is mapped from the saved entity, so it carries the trimmed code and the
            // stored timestamps. Consumables are re-read from the database, not echoed from the
            // dto.
            var created = ResourceMapper.FromDbToDto.Compile().Invoke(dbEntity);
            created.DocumentEntries = ResourceDocumentsCodec.Parse(created.Documents);
            created.Consumables = await LoadConsumablesAsync(aplatzId);
            return created;
        }

        public async Task<ResourceDto?> UpdateAsync(string code, ResourceDto dto, string currentUser)
        {
            // The entity is loaded tracked, so the property assignments below become an UPDATE on
            // SaveChangesAsync. A code that does not match exactly returns null before any
            // validation runs.
            var dbEntity = await beasContext.Resources.FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity == null)
            {
                return null;
            }

            // requireCode is false because the key comes from the route and the row's Code is
            // never reassigned below.
            ResourceMapper.FromDtoToDomain(dto).Validate(requireCode: false);
            // Passing the route code excludes this resource from the one-placeholder-per-group
            // check.
            await ValidatePlaceholderInvariantsAsync(dto, code);

            var now = DateTime.Now;

            // As in create, a null DocumentEntries keeps whatever raw Documents string the dto
            // carries, and that string then overwrites the stored value.
            if (dto.DocumentEntries != null)
            {
                dto.Documents = ResourceDocumentsCodec.Serialize(dto.DocumentEntries);
            }

            // Every mapped column is overwritten from the dto, including null values, so a partial
            // dto clears the fields it leaves out.
            dbEntity.Description = dto.Description;
            dbEntity.ResourceType = dto.ResourceType;
            dbEntity.CostCenterId = dto.CostCenterId;
            dbEntity.ProcessingTimePercent = dto.ProcessingTimePercent;
            dbEntity.SetupTimePercent = dto.SetupTimePercent;
            dbEntity.FullCostProcessing = dto.FullCostProcessing;
            dbEntity.OverheadProcessing = dto.OverheadProcessing;
            dbEntity.FullCostSetup = dto.FullCostSetup;
            dbEntity.OverheadSetup = dto.OverheadSetup;
            dbEntity.CapacityHoursPerDay = dto.CapacityHoursPerDay;
            dbEntity.MachinePersonCount = dto.MachinePersonCount;
            dbEntity.TimeEfficiency = dto.TimeEfficiency;
            dbEntity.Group = dto.Group;
            dbEntity.ResponsiblePerson = dto.ResponsiblePerson;
            dbEntity.Location = dto.Location;
            dbEntity.MarginalDirectLabor = dto.MarginalDirectLabor;
            dbEntity.MarginalIndirectLabor = dto.MarginalIndirectLabor;
            dbEntity.MarginalOtherLabor = dto.MarginalOtherLabor;
            dbEntity.MarginalDepreciationLabor = dto.MarginalDepreciationLabor;
            dbEntity.MarginalAllocationLabor = dto.MarginalAllocationLabor;
            dbEntity.FixedDirectLabor = dto.FixedDirectLabor;
            dbEntity.FixedIndirectLabor = dto.FixedIndirectLabor;
            dbEntity.FixedOtherLabor = dto.FixedOtherLabor;
            dbEntity.FixedDepreciationLabor = dto.FixedDepreciationLabor;
            dbEntity.FixedAllocationLabor = dto.FixedAllocationLabor;
            dbEntity.CostExtended = dto.CostExtended;
            dbEntity.ProcessingFullCost = dto.ProcessingFullCost;
            dbEntity.ProcessingOverhead = dto.ProcessingOverhead;
            dbEntity.ProcessingTimeTypeId = dto.ProcessingTimeTypeId;
            dbEntity.SetupTimeTypeId = dto.SetupTimeTypeId;
            dbEntity.PostProcessingFullCost = dto.PostProcessingFullCost;
            dbEntity.PostProcessingOverhead = dto.PostProcessingOverhead;
            dbEntity.PostProcessingTimeTypeId = dto.PostProcessingTimeTypeId;
            dbEntity.AuxiliaryFullCost = dto.AuxiliaryFullCost;
            dbEntity.AuxiliaryOverhead = dto.AuxiliaryOverhead;
            dbEntity.AuxiliaryTimeTypeId = dto.AuxiliaryTimeTypeId;
            dbEntity.PersonalCostActive = dto.PersonalCostActive;
            dbEntity.PersonalCostOverhead = dto.PersonalCostOverhead;
            dbEntity.PersonalCostFullCost = dto.PersonalCostFullCost;
            dbEntity.PersonalTimeTypeId = dto.PersonalTimeTypeId;
            dbEntity.CostValidFrom = dto.CostValidFrom;
            dbEntity.Outsourcing = dto.Outsourcing;
            dbEntity.TransitionTime = dto.TransitionTime;
            dbEntity.IsGroupResource = dto.IsGroupResource;
            dbEntity.CapacityCheckLimit = dto.CapacityCheckLimit;
            dbEntity.PoolLimit = dto.PoolLimit;
            dbEntity.MultiOrderOperation = dto.MultiOrderOperation;
            dbEntity.SingleUser = dto.SingleUser;
            dbEntity.SameStartEndTime = dto.SameStartEndTime;
            dbEntity.PreamblerId = dto.PreamblerId;
            dbEntity.Image1 = dto.Image1;
            dbEntity.Image2 = dto.Image2;
            dbEntity.Image3 = dto.Image3;
            dbEntity.Documents = dto.Documents;
            dbEntity.MinLotSize = dto.MinLotSize;
            dbEntity.MaxLotSize = dto.MaxLotSize;
            dbEntity.ApsView = dto.ApsView;
            dbEntity.CapacityPlanning = dto.CapacityPlanning;
            dbEntity.ColorId = dto.ColorId;
            dbEntity.OptimizedSort = dto.OptimizedSort;
            dbEntity.OptimizedId = dto.OptimizedId;
            dbEntity.Active = dto.Active;
            dbEntity.NotDivideTime = dto.NotDivideTime;
            dbEntity.BitmapId = dto.BitmapId;
            dbEntity.LayerPlan = dto.LayerPlan;
            dbEntity.BranchId = dto.BranchId;
            dbEntity.BranchName = dto.BranchName;
            dbEntity.UDF1 = dto.UDF1;
            dbEntity.UDF2 = dto.UDF2;
            dbEntity.UDF3 = dto.UDF3;
            dbEntity.UDF4 = dto.UDF4;
            dbEntity.UDF5 = dto.UDF5;
            dbEntity.UDF6 = dto.UDF6;
            dbEntity.UDF7 = dto.UDF7;
            dbEntity.UDF8 = dto.UDF8;
            dbEntity.UDF9 = dto.UDF9;
            dbEntity.UDF10 = dto.UDF10;
            dbEntity.UDF11 = dto.UDF11;
            dbEntity.UDF12 = dto.UDF12;
            dbEntity.UDF13 = dto.UDF13;
            dbEntity.UDF14 = dto.UDF14;
            dbEntity.UDF15 = dto.UDF15;
            dbEntity.Remark = dto.Remark;
            dbEntity.PurchaseOrderWarehouse = dto.PurchaseOrderWarehouse;
            dbEntity.WmsProductionLine = dto.WmsProductionLine;
            // Only the modified pair is stamped. CreatedTimestamp and CreatedUser keep their
            // original values.
            dbEntity.ModifiedTimestamp = now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            // Consumables (BEAS_MAT) are a separate table with their own key and are not part of the resource
            // document; null leaves the table untouched (older clients).
            var aplatzId = dbEntity.Code.Trim();
            // The consumables are replaced after the resource row is saved, in their own save.
            await SaveConsumablesAsync(aplatzId, dto.Consumables, currentUser, now);

            // Calendar cascade when capacity-relevant fields changed
            // (IsGroupResource flag, CapacityCheckLimit, TimeEfficiency, MachinePersonCount).
            // From = "now" rounded to the start of the day; calendars in the past are NOT touched.
            var fromDate = now.Date;
            // This runs on every update, whatever fields changed. The regeneration window starts
            // at today's midnight, and RecomputeAsync follows it for the same code.
            await calendarService.RegenerateAsync(aplatzId, fromDate, await calendarService.GetHorizonEndAsync(fromDate), currentUser, markForRecompute: true);
            await calendarService.RecomputeAsync(aplatzId, currentUser);

            // The tracked entity already holds the new values, so no reload is needed for the
            // resource fields. Consumables are re-read after their replacement.
            var updated = ResourceMapper.FromDbToDto.Compile().Invoke(dbEntity);
            updated.DocumentEntries = ResourceDocumentsCodec.Parse(updated.Documents);
            updated.Consumables = await LoadConsumablesAsync(aplatzId);
            return updated;
        }

        public async Task DeleteAsync(string code)
        {
            // Unlike the other lookups, a missing code throws instead of returning null.
            var dbEntity = await beasContext.Resources.FirstOrDefaultAsync(x => x.Code == code)
                ?? throw new KeyNotFoundException($"Resource with code '{code}' not found.");

            // The blocking checks run in a fixed order, and the first reference found decides the
            // error message. Nothing has been removed or saved yet, so a blocked delete leaves all
            // data as it was.
            var isUsedInOperation = await beasContext.Operations.AnyAsync(o => o.ResourceId == code);
            if (isUsedInOperation)
            {
                throw new InvalidOperationException($"Resource '{code}' cannot be deleted because it is referenced in operations (BEAS_AG).");
            }

            var isUsedInItemRouting = await beasContext.ItemRoutings.AnyAsync(o => o.ResourceCode == code);
            if (isUsedInItemRouting)
            {
                throw new InvalidOperationException($"Resource '{code}' cannot be deleted because it is referenced in item operations (BEAS_APL).");
            }

            var isUsedInWorkOrderRouting = await beasContext.WorkOrderRoutings.AnyAsync(o => o.ResourceId == code);
            if (isUsedInWorkOrderRouting)
            {
                throw new InvalidOperationException($"Resource '{code}' cannot be deleted because it is referenced in work order operations (BEAS_FTAPL).");
            }

            var isUsedInWorkOrderTimeStamp = await beasContext.WorkOrderTimeStamps.AnyAsync(t => t.ResourceId == code);
            if (isUsedInWorkOrderTimeStamp)
            {
                throw new InvalidOperationException($"Resource '{code}' cannot be deleted because it is referenced in work order time stamps (BEAS_FTSTMP).");
            }

            // Blocking: tool reference on item routing operation (BEAS_APL_WKZ)
            var isUsedAsItemRoutingTool = await beasContext.ItemRoutingTools.AnyAsync(t => t.ToolCode == code);
            if (isUsedAsItemRoutingTool)
            {
                throw new InvalidOperationException($"Resource '{code}' cannot be deleted because it is referenced as a tool in item operations (BEAS_APL_WKZ).");
            }

            // Blocking: tool reference on work order operation (BEAS_FTAPL_WKZ)
            var isUsedAsWorkOrderRoutingTool = await beasContext.WorkOrderRoutingTools.AnyAsync(t => t.ToolCode == code);
            if (isUsedAsWorkOrderRoutingTool)
            {
                throw new InvalidOperationException($"Resource '{code}' cannot be deleted because it is referenced as a tool in work order operations (BEAS_FTAPL_WKZ).");
            }

            // Transit rows are removed in both directions, as source and as destination, so no row
            // is left pointing at the deleted code.
            var transitTimesToRemove = await beasContext.TransitTimes
                .Where(t => t.DestinationResourceId == code || t.SourceResourceId == code)
                .ToListAsync();
            beasContext.TransitTimes.RemoveRange(transitTimesToRemove);

            var downtimesToRemove = await beasContext.ResourceDowntimes.Where(d => d.ResourceCode == code).ToListAsync();
            beasContext.ResourceDowntimes.RemoveRange(downtimesToRemove);

            // Consumables, calendars, plannings and maintenance objects are only staged for
            // removal here. They are deleted together with the resource in the single save below.
            var consumablesToRemove = await beasContext.ResourceConsumables.Where(c => c.AplatzId == code).ToListAsync();
            beasContext.ResourceConsumables.RemoveRange(consumablesToRemove);

            var calendarsToRemove = await beasContext.ResourceCalendars
                .Where(c => c.Resource == code)
                .ToListAsync();
            beasContext.ResourceCalendars.RemoveRange(calendarsToRemove);

            var planningsToRemove = await beasContext.ResourcePlannings
                .Where(p => p.Resource == code)
                .ToListAsync();
            beasContext.ResourcePlannings.RemoveRange(planningsToRemove);

            // Only maintenance objects whose BaseObjectType is exactly "resource" and whose
            // BaseObjectId matches the code are removed.
            var maintenanceObjectsToRemove = await beasContext.MaintenanceObjects
                .Where(m => m.BaseObjectType == "resource" && m.BaseObjectId == code)
                .ToListAsync();
            beasContext.MaintenanceObjects.RemoveRange(maintenanceObjectsToRemove);

            // Capture group before the row goes away so we can aggregate it afterwards.
            var groupKey = dbEntity.Group?.Trim();

            beasContext.Resources.Remove(dbEntity);

            // This one save deletes the resource and every dependent row staged above together.
            await beasContext.SaveChangesAsync();

            // If the deleted resource was a member of a group, re-aggregate the group's placeholder
            // calendar from today up to the horizon end.
            if (!string.IsNullOrEmpty(groupKey))
            {
                var aggFrom = DateTime.Now.Date;
                // Aggregation runs after the save, so the deleted member no longer exists in the
                // database when the group calendar is rebuilt.
                await calendarService.AggregateGroupAsync(groupKey, aggFrom, await calendarService.GetHorizonEndAsync(aggFrom));
            }
        }

        /// <summary>
        /// Manually trigger a capacity-calendar regeneration + recompute for a single resource,
        /// starting at <paramref name="fromDate"/>. Unknown codes are ignored.
        /// </summary>
        public async Task RecalcCapacityAsync(string code, DateTime fromDate, string currentUser)
        {
            // The lookup is tracked because ModifiedTimestamp and ModifiedUser are updated at the
            // end of the method.
            var dbEntity = await beasContext.Resources.FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity == null)
            {
                return;
            }

            // A time part is dropped, so a fromDate at 14:30 starts the window at midnight of that
            // day.
            var from = fromDate.Date;
            // The calendar is regenerated with markForRecompute true and then recomputed. This
            // method does not aggregate the resource's group.
            await calendarService.RegenerateAsync(code, from, await calendarService.GetHorizonEndAsync(from), currentUser, markForRecompute: true);
            await calendarService.RecomputeAsync(code, currentUser);

            // The modified stamp takes a fresh DateTime.Now, taken after the calendar work
            // finishes, and is saved separately from the calendar service's writes.
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;
            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Bulk-recalc entrypoint. Regenerates + recomputes calendars for every resource code in
        /// <paramref name="codes"/> that exists, one resource at a time, then re-aggregates the affected
        /// groups' placeholders. Unknown codes are silently ignored. Empty list → no-op.
        /// </summary>
        public async Task RecalcCapacityBulkAsync(IReadOnlyList<string> codes, DateTime fromDate, string currentUser)
        {
            // Example: [" R1", "R1 ", "", "r1"] gives ["R1", "r1"], because Distinct uses the
            // default case-sensitive string comparison. A null entry throws on Trim.
            var distinctCodes = codes
                .Select(c => c.Trim())
                .Where(c => !string.IsNullOrEmpty(c))
                .Distinct()
                .ToList();

            // Codes that match no resource produce no target. With an empty list the query and
            // GetHorizonEndAsync still run, but both loops below do nothing.
            var targets = await BuildRecalcTargetsQuery(distinctCodes).ToListAsync();

            var from = fromDate.Date;
            // The horizon end is fetched once, so every resource and group in this batch uses the
            // same window.
            var to = await calendarService.GetHorizonEndAsync(from);

            // Regenerate + recompute each target, clearing the change tracker after each resource
            // so tracked rows from earlier iterations are released.
            foreach (var target in targets)
            {
                // Here markForRecompute is false, unlike the single-resource paths. RecomputeAsync
                // is still called right after for the same trimmed code.
                await calendarService.RegenerateAsync(target.Code.Trim(), from, to, currentUser, markForRecompute: false);
                await calendarService.RecomputeAsync(target.Code.Trim(), currentUser);
                // Clearing after each resource keeps the tracker from growing over a long batch.
                // Entities loaded before this point are no longer tracked afterwards.
                beasContext.ChangeTracker.Clear();
            }

            // Aggregate every affected placeholder. Deduped.
            var affectedGroups = targets
                .Select(t => t.Group?.Trim())
                .Where(g => !string.IsNullOrEmpty(g))
                .Select(g => g!)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            foreach (var groupKey in affectedGroups)
            {
                // Each group is aggregated once over the same from–to window, and the tracker is
                // cleared after each group, as in the resource loop.
                await calendarService.AggregateGroupAsync(groupKey, from, to);
                beasContext.ChangeTracker.Clear();
            }
        }
    }
}
