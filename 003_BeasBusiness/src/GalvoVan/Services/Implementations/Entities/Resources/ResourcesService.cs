/*
 * Reads and creates resource records through one EF Core context, converting entities to DTOs with
 * ResourceMapper's projection expression. A lookup by code adds parsed document entries, checked
 * for availability against the attachments repository, and the resource's consumable rows.
 * Creation validates the DTO, allows one group placeholder per group, rejects duplicate codes and
 * can copy outgoing transit times from another resource. It then stores consumables and generates
 * the calendar from today. Consumables are synced by comparing the incoming list with stored rows
 * by trimmed item code, and a helper can wrap a record save and that sync in one transaction.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.TransitTime;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Implementations.Entities.Resources.ResourceDocuments;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.Resources
{
    public partial class ResourcesService : IResourcesRepository
    {
        /// <summary>
        /// Deferred, untracked query whose mapping is handed to the provider through Select; unlike
        /// GetByKeyAsync it leaves DocumentEntries and Consumables unfilled.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Resource.ResourceDto> Get() => beasContext.Resources.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Resource.ResourceMapper.FromDbToDto);
        /// <summary>
        /// One context is shared by every method, so any SaveChangesAsync here also writes whatever
        /// else is pending on its change tracker.
        /// </summary>
        private readonly BeasDbContext beasContext;
        private readonly IBeasResourceCalendarService calendarService;
        private readonly Services.Repositories.System.ISapAttachmentsRepository sapAttachments;

        public ResourcesService(BeasDbContext beasContext, IBeasResourceCalendarService calendarService, Services.Repositories.System.ISapAttachmentsRepository sapAttachments)
        {
            this.beasContext = beasContext;
            this.calendarService = calendarService;
            this.sapAttachments = sapAttachments;
        }

        /// <summary>
        /// Matches Code exactly as passed, with no trimming, and returns null instead of throwing
        /// when no row matches. The mapper expression is compiled through the cache and run in
        /// memory on the loaded entity; the document and consumable enrichment is the same that
        /// CreateAsync applies to its result.
        /// </summary>
        public async Task<ResourceDto> GetByKeyAsync(string code)
        {
            var result = await beasContext.Resources.AsNoTracking()
                .FirstOrDefaultAsync(x => x.Code == code);

            if (result == null)
                return null;

            var dto = ExpressionCompileCache.CompileCached<Func<ResourceDB, ResourceDto>>(ResourceMapper.FromDbToDto).Invoke(result);
            dto.DocumentEntries = ResourceDocumentsCodec.Parse(dto.Documents);
            await ResourceDocumentAvailability.ApplyAsync(dto.DocumentEntries, sapAttachments);
            dto.Consumables = await LoadConsumablesAsync(code);

            return dto;
        }

        /// <summary>
        /// Yields an empty list when the resource has no consumables; the rows are loaded untracked
        /// because they are only copied into DTOs.
        /// </summary>
        private async Task<List<ResourceConsumableDto>> LoadConsumablesAsync(string aplatzId)
        {
            var rows = await beasContext.ResourceConsumables.AsNoTracking()
                .Where(c => c.AplatzId == aplatzId)
                .ToListAsync();

            return rows.Select(c => new ResourceConsumableDto
            {
                AplatzId = c.AplatzId,
                ItemCode = c.ItemCode,
                Info = c.Info,
            }).ToList();
        }

        /// <summary>
        /// A null list leaves stored rows untouched, while an empty list deletes them all; rows are
        /// matched by trimmed ItemCode, and a null ItemCode in the input throws at Trim.
        /// </summary>
        private async Task SaveConsumablesAsync(string aplatzId, List<ResourceConsumableDto>? consumables, string? currentUser, DateTime now)
        {
            if (consumables == null)
                return;

            // Loaded tracked, so the Info edits below are written by the final SaveChangesAsync,
            // and rows removed further down stay in this list for the lookup in the loop.
            var existing = await beasContext.ResourceConsumables
                .Where(c => c.AplatzId == aplatzId)
                .ToListAsync();

            // keptItems ignores case and exactItems does not, so a stored code found only in
            // keptItems differs from its incoming code by case or surrounding whitespace. Example:
            // stored "abc" and incoming " ABC " trim to "abc" and "ABC", which match ignoring case
            // but not exactly.
            var keptItems = consumables.Select(c => c.ItemCode.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var exactItems = consumables.Select(c => c.ItemCode.Trim()).ToHashSet(StringComparer.Ordinal);

            // Stored rows with no case-insensitive match in the incoming list are deleted.
            beasContext.ResourceConsumables.RemoveRange(
                existing.Where(e => !keptItems.Contains(e.ItemCode.Trim())));

            // Re-keyed under a different ItemCode (different case, or carrying whitespace): SAP might
            // treat the two as the same item, so don't leave a stale row behind for the old key.
            var rekeyed = existing
                .Where(e => keptItems.Contains(e.ItemCode.Trim()) && !exactItems.Contains(e.ItemCode.Trim()))
                .ToList();
            // The deletion is flushed at once, so it reaches the database before the insert of the
            // replacement row whose code differs only by case or whitespace.
            if (rekeyed.Count > 0)
            {
                beasContext.ResourceConsumables.RemoveRange(rekeyed);
                await beasContext.SaveChangesAsync();
            }

            foreach (var incoming in consumables)
            {
                var itemCode = incoming.ItemCode.Trim();
                // Can return a row already marked deleted above, which is how a re-keyed item
                // keeps its creation stamp.
                var existingRow = existing.FirstOrDefault(e => string.Equals(e.ItemCode.Trim(), itemCode, StringComparison.OrdinalIgnoreCase));

                // New or re-keyed items are inserted with ItemCode exactly as sent, untrimmed. In
                // the example, "abc" is found but "abc" differs from "ABC", so a row " ABC " is
                // added that keeps the old CreatedTimestamp and CreatedUser.
                if (existingRow == null || existingRow.ItemCode.Trim() != itemCode)
                {
                    beasContext.ResourceConsumables.Add(new ResourceConsumableDB
                    {
                        AplatzId = aplatzId,
                        ItemCode = incoming.ItemCode,
                        Info = incoming.Info,
                        CreatedTimestamp = existingRow?.CreatedTimestamp ?? now,
                        CreatedUser = existingRow?.CreatedUser ?? currentUser,
                        ModifiedTimestamp = now,
                        ModifiedUser = currentUser
                    });
                }
                else if ((existingRow.Info ?? string.Empty) != (incoming.Info ?? string.Empty))
                {
                    // Null and empty Info count as equal, so switching between them, like leaving
                    // Info unchanged, keeps the modified stamps as they were.
                    existingRow.Info = incoming.Info;
                    existingRow.ModifiedTimestamp = now;
                    existingRow.ModifiedUser = currentUser;
                }
            }

            // Writes the inserts and Info updates queued in the loop.
            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Only "J" or "Y" marks a placeholder; any other flag returns at once. A blank Group
        /// throws ArgumentException, and any other placeholder with exactly the trimmed Group
        /// throws; excludeCode lets a caller skip one resource's own row.
        /// </summary>
        private async Task ValidatePlaceholderInvariantsAsync(ResourceDto dto, string? excludeCode = null)
        {
            bool becomingPlaceholder = dto.IsGroupResource == "J" || dto.IsGroupResource == "Y";
            if (!becomingPlaceholder)
                return;

            if (string.IsNullOrWhiteSpace(dto.Group))
                throw new ArgumentException("A group placeholder resource must have a Group assigned.");

            var trimmedGroup = dto.Group!.Trim();
            bool siblingExists = await beasContext.Resources
                .AnyAsync(r => r.Group == trimmedGroup
                               && (r.IsGroupResource == "J" || r.IsGroupResource == "Y")
                               && (excludeCode == null || r.Code != excludeCode));

            if (siblingExists)
                throw new InvalidOperationException(
                    $"Group '{trimmedGroup}' already has a placeholder resource. Only one placeholder is allowed per group.");
        }

        /// <summary>
        /// Every check runs before anything is added to the context, so a rejected DTO leaves it
        /// untouched.
        /// </summary>
        public async Task<ResourceDto> CreateAsync(ResourceDto dto, string? currentUser)
        {
            var ent = ResourceMapper.FromDtoToDomain(dto);
            ent.Validate(true);
            await ValidatePlaceholderInvariantsAsync(dto, excludeCode: null);

            // Trimmed before the duplicate check and before storage, so " R1 " is rejected when
            // "R1" exists.
            var trimmedCode = dto.Code.Trim();
            bool codeExists = await beasContext.Resources.AnyAsync(x => x.Code == trimmedCode);
            if (codeExists)
                throw new AlreadyExistsException("RESOURCE", trimmedCode);

            // Local time, used for every stamp written here and as the calendar start.
            var now = DateTime.Now;

            // With DocumentEntries null, dto.Documents is stored as given; otherwise the
            // serialized entries replace it.
            if (dto.DocumentEntries != null)
                dto.Documents = ResourceDocumentsCodec.Serialize(dto.DocumentEntries);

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
                ModifiedUser = currentUser
            };

            // Only queued here, so the resource and its copied transit times are written by the
            // single SaveChangesAsync below.
            beasContext.Resources.Add(dbEntity);

            // Copies only rows where the named resource is the source, giving the new resource the
            // same destinations and times; a blank value skips copying and an unknown code copies
            // nothing.
            var copyFrom = dto.CopyTransitTimesFrom?.Trim();
            if (!string.IsNullOrEmpty(copyFrom))
            {
                var sourceRows = await beasContext.TransitTimes.AsNoTracking()
                    .Where(t => t.SourceResourceId == copyFrom)
                    .ToListAsync();
                foreach (var row in sourceRows)
                {
                    beasContext.TransitTimes.Add(new TransitTimeDB
                    {
                        SourceResourceId = trimmedCode,
                        DestinationResourceId = row.DestinationResourceId,
                        TransitTime = row.TransitTime,
                        CreatedTimestamp = now,
                        CreatedUser = currentUser,
                        ModifiedTimestamp = now,
                        ModifiedUser = currentUser
                    });
                }
            }

            // Consumables and the calendar are written after this save and outside any transaction
            // opened here, so a failure in either leaves the resource row stored.
            await beasContext.SaveChangesAsync();
            // Code was already trimmed, so this equals trimmedCode.
            var aplatzId = dbEntity.Code.Trim();
            await SaveConsumablesAsync(aplatzId, dto.Consumables, currentUser, now);

            // Auto-create the calendar from today onwards for every new resource. No history is backfilled.
            var calendarFrom = now.Date;
            // The calendar runs from midnight today to the horizon end computed for that date.
            await calendarService.RegenerateAsync(aplatzId, calendarFrom, await calendarService.GetHorizonEndAsync(calendarFrom), currentUser);

            // Builds the returned DTO from the in-memory entity, the same way GetByKeyAsync does
            // after loading.
            var created = ExpressionCompileCache.CompileCached<Func<ResourceDB, ResourceDto>>(ResourceMapper.FromDbToDto).Invoke(dbEntity);
            created.DocumentEntries = ResourceDocumentsCodec.Parse(created.Documents);
            await ResourceDocumentAvailability.ApplyAsync(created.DocumentEntries, sapAttachments);
            created.Consumables = await LoadConsumablesAsync(aplatzId);
            return created;
        }

        /// <summary>
        /// Saves the pending record changes and then syncs consumables, which can call
        /// SaveChangesAsync up to twice, so that all of it commits or none does.
        /// </summary>
        private async Task SaveRecordWithConsumablesAsync(string code, List<ResourceConsumableDto>? consumables, string? currentUser, DateTime now)
        {
            // A transaction is opened only on a relational provider with none active; inside a
            // caller's transaction the commit is left to that caller, and other providers run
            // without one.
            var transaction = beasContext.Database.IsRelational() && beasContext.Database.CurrentTransaction == null
                ? await beasContext.Database.BeginTransactionAsync()
                : null;
            try
            {
                await beasContext.SaveChangesAsync();
                await SaveConsumablesAsync(code, consumables, currentUser, now);
                // If either step throws, the commit is skipped and disposing the uncommitted
                // transaction rolls it back.
                if (transaction != null)
                    await transaction.CommitAsync();
            }
            finally
            {
                if (transaction != null)
                    await transaction.DisposeAsync();
            }
        }
    }
}
