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
        public IQueryable<global::BeasBusiness.Models.Resource.ResourceDto> Get() => beasContext.Resources.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Resource.ResourceMapper.FromDbToDto);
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
        /// Reads one resource by its exact code without tracking it. Returns null when no row
        /// matches, instead of throwing. Documents are parsed and checked for availability, and the
        /// consumables are attached.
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
        /// Consumables are stored under AplatzId, which holds the resource code. Rows are read
        /// without tracking, so editing the returned list changes nothing in the database.
        /// </summary>
        private async Task<List<ResourceConsumableDto>> LoadConsumablesAsync(string aplatzId)
        {
            var rows = await beasContext.ResourceConsumables.AsNoTracking()
                .Where(c => c.AplatzId == aplatzId)
                .ToListAsync();

            return rows.Select(c => new ResourceConsumableDto
            {
                ItemCode = c.ItemCode,
                Info = c.Info,
            }).ToList();
        }

        /// <summary>
        /// Replaces the stored consumables of one resource with the given list. A null list leaves
        /// the stored rows untouched, while an empty list removes them all. Item codes are matched
        /// after trimming and without regard to case.
        /// </summary>
        private async Task SaveConsumablesAsync(string aplatzId, List<ResourceConsumableDto>? consumables, string? currentUser, DateTime now)
        {
            if (consumables == null)
                return;

            var existing = await beasContext.ResourceConsumables
                .Where(c => c.AplatzId == aplatzId)
                .ToListAsync();

            // Used to decide which stored rows survive. An item survives if any incoming code
            // equals it ignoring case.
            var keptItems = consumables.Select(c => c.ItemCode.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Used to tell a surviving row whose stored spelling differs from the incoming one.
            // For example, stored "abc" and incoming " ABC " match in keptItems but not in
            // exactItems.
            var exactItems = consumables.Select(c => c.ItemCode.Trim()).ToHashSet(StringComparer.Ordinal);

            beasContext.ResourceConsumables.RemoveRange(
                existing.Where(e => !keptItems.Contains(e.ItemCode.Trim())));

            // Re-keyed under a different ItemCode (different case, or carrying whitespace): SAP might
            // treat the two as the same item, so don't leave a stale row behind for the old key.
            var rekeyed = existing
                .Where(e => keptItems.Contains(e.ItemCode.Trim()) && !exactItems.Contains(e.ItemCode.Trim()))
                .ToList();
            // The removal of re-keyed rows is saved on its own, before their replacements are
            // added below. That way the delete reaches the database ahead of the insert of the
            // same item under its new spelling.
            if (rekeyed.Count > 0)
            {
                beasContext.ResourceConsumables.RemoveRange(rekeyed);
                await beasContext.SaveChangesAsync();
            }

            foreach (var incoming in consumables)
            {
                var itemCode = incoming.ItemCode.Trim();
                var existingRow = existing.FirstOrDefault(e => string.Equals(e.ItemCode.Trim(), itemCode, StringComparison.OrdinalIgnoreCase));

                // A row is inserted either when the item is new or when it was re-keyed above. In
                // the re-keyed case, the created timestamp and created user carry over from the
                // removed row, so the original creation data survives the re-key.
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
                    existingRow.Info = incoming.Info;
                    existingRow.ModifiedTimestamp = now;
                    existingRow.ModifiedUser = currentUser;
                }
            }

            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Enforces that at most one placeholder resource exists per group. A placeholder is a
        /// resource whose IsGroupResource is "J" or "Y". Both values are checked here and in the
        /// query, so either flag counts as a placeholder.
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
        /// Creates a resource, optionally copies transit times from another one, saves its
        /// consumables and builds its calendar. Throws AlreadyExistsException if the trimmed code
        /// is already taken.
        /// </summary>
        public async Task<ResourceDto> CreateAsync(ResourceDto dto, string? currentUser)
        {
            var ent = ResourceMapper.FromDtoToDomain(dto);
            // The domain check runs before any database access, so invalid input fails without a
            // query.
            ent.Validate(true);
            await ValidatePlaceholderInvariantsAsync(dto, excludeCode: null);

            // The code is trimmed before the duplicate check and before it is stored. So " R1" and
            // "R1" count as the same resource.
            var trimmedCode = dto.Code.Trim();
            bool codeExists = await beasContext.Resources.AnyAsync(x => x.Code == trimmedCode);
            if (codeExists)
                throw new AlreadyExistsException("RESOURCE", trimmedCode);

            var now = DateTime.Now;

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

            beasContext.Resources.Add(dbEntity);

            // Transit times of another resource can be copied onto the new one. Only rows where
            // that resource is the source are copied. The source becomes the new code, while
            // destinations and times are kept. If the source resource has no rows, nothing is
            // copied.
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

            // The resource is saved before consumables, calendar and transit times are used. They
            // all refer to it by its code, and the calendar service runs its own queries against
            // it.
            await beasContext.SaveChangesAsync();
            var aplatzId = dbEntity.Code.Trim();
            await SaveConsumablesAsync(aplatzId, dto.Consumables, currentUser, now);

            // Auto-create the calendar from today onwards for every new resource. No history is backfilled.
            var calendarFrom = now.Date;
            await calendarService.RegenerateAsync(aplatzId, calendarFrom, await calendarService.GetHorizonEndAsync(calendarFrom), currentUser, allowCreate: true);

            var created = ExpressionCompileCache.CompileCached<Func<ResourceDB, ResourceDto>>(ResourceMapper.FromDbToDto).Invoke(dbEntity);
            created.DocumentEntries = ResourceDocumentsCodec.Parse(created.Documents);
            await ResourceDocumentAvailability.ApplyAsync(created.DocumentEntries, sapAttachments);
            created.Consumables = await LoadConsumablesAsync(aplatzId);
            return created;
        }

        private async Task SaveRecordWithConsumablesAsync(string code, List<ResourceConsumableDto>? consumables, string? currentUser, DateTime now)
        {
            // Opens a transaction only on a relational provider and only when none is already
            // active. If the caller already holds one, these writes join it and the commit is left
            // to the caller.
            var transaction = beasContext.Database.IsRelational() && beasContext.Database.CurrentTransaction == null
                ? await beasContext.Database.BeginTransactionAsync()
                : null;
            try
            {
                // The resource row is saved first, then the consumables. Both commit together in
                // the transaction opened above.
                await beasContext.SaveChangesAsync();
                await SaveConsumablesAsync(code, consumables, currentUser, now);
                if (transaction != null)
                    await transaction.CommitAsync();
            }
            finally
            {
                // If either save throws before the commit, disposing the uncommitted transaction
                // rolls both back.
                if (transaction != null)
                    await transaction.DisposeAsync();
            }
        }

        /// <summary>
        /// Updates a resource under a row lock. When the client sends the ModifiedDate it loaded,
        /// that value serves as an optimistic concurrency token. The code itself is never changed
        /// here. Throws KeyNotFoundException when no row matches the filter.
        /// </summary>
        public async Task<ResourceDto> UpdateAsync(string code, ResourceDto dto, string? currentUser)
        {
            // ModifiedTimestamp last loaded by the client, used as the concurrency token.
            var hasClientModifiedDate = dto.ModifiedDate.HasValue;

            var scopes = Infrastructure.System.Query.RequestQueryHints.CreateScopes(Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance<Infrastructure.System.Query.Sql.SqlMemberQueryContext>(activeScopeContext.RootServicesOrThrow));
            var sqlContext = (Infrastructure.System.Query.Sql.SqlMemberQueryContext)scopes.Context;
            var translators = scopes.Translators;
            await sqlContext.EnsureInitializedAsync();

            // Builds the member model of ResourceDB, which the filter and select translation below
            // rely on.
            var memberResult = await Query.MemberQueryModelBuilder.BuildAsync(activeScopeContext.RootServicesOrThrow, typeof(ResourceDB));

            try
            {
            ResourceDB result;
            SqlBlockModel keyWhereClause;
            {
                // dto.Code is the resource's own key and is never changed here.
                var memberQuery = new Query.MemberQueryModel
                {
                    Entity = memberResult.Model,
                    QueryType = Core.Models.Primitives.QueryType.LogicalQuery,
                };
                var parameters = new List<QueryProtocolConnectionParameter>();
                memberQuery.Filter = new FilterModel((Expression<Func<ResourceDB, bool>>)(x =>
                                       x.Code == code))
                                   .Build(parameters);

                var whereClause = translators.Translate(memberQuery);
                // The key-only filter is kept apart from the token filter. The reload after saving
                // must find the row even though its timestamp has just changed.
                keyWhereClause = whereClause;

                // With a client token, the locking select only matches while the stored
                // ModifiedTimestamp still equals it. IS NOT DISTINCT FROM also makes a null token
                // match a null column, where plain "=" would never match.
                if (hasClientModifiedDate)
                {
                    whereClause = new SqlBlockModel
                    {
                        Sql =
                            (whereClause.Sql ?? string.Empty) +
                            " AND \"ResourceDB_1\".\"ModifiedTimestamp\" IS NOT DISTINCT FROM @cM",
                        Arguments = [.. whereClause.Arguments, new QueryProtocolConnectionParameter(dto.ModifiedDate!.Value)],
                    };
                }

                var selectSql = translators.Translate((Expression<Func<ResourceDB, ResourceDB>>)(x => x), whereClause.Sql);

                // FOR UPDATE locks the row until the surrounding transaction ends. This keeps a
                // concurrent update from writing between this read and the save.
                result = await sqlContext.ExecuteRawSingleAsync<ResourceDB>(
                    selectSql + " FOR UPDATE",
                    whereClause.Arguments);
            }

            if (result == null)
            {
                throw new KeyNotFoundException($"Resource {code} was not found.");
            }

            ResourceMapper.FromDtoToDomain(dto).Validate();

            // Compares the token again in memory. When they differ, the conflict exception reports
            // who last modified the row and when, so the client can show it before reloading.
            if (hasClientModifiedDate && dto.ModifiedDate!.Value != result.ModifiedTimestamp)
                throw new ConflictException(
                    "The resource was changed by another user since it was loaded. Reload it before saving.",
                    result.ModifiedUser,
                    result.ModifiedTimestamp);

            // The trimmed code is excluded, so saving an existing placeholder with an unchanged
            // group does not count it as its own conflicting sibling.
            await ValidatePlaceholderInvariantsAsync(dto, excludeCode: code.Trim());

            var now = DateTime.Now;

            result.Description = dto.Description;
            result.ResourceType = dto.ResourceType;
            result.CostCenterId = dto.CostCenterId;
            result.ProcessingTimePercent = dto.ProcessingTimePercent;
            result.SetupTimePercent = dto.SetupTimePercent;
            result.FullCostProcessing = dto.FullCostProcessing;
            result.OverheadProcessing = dto.OverheadProcessing;
            result.FullCostSetup = dto.FullCostSetup;
            result.OverheadSetup = dto.OverheadSetup;
            result.CapacityHoursPerDay = dto.CapacityHoursPerDay;
            result.MachinePersonCount = dto.MachinePersonCount;
            result.TimeEfficiency = dto.TimeEfficiency;
            result.Group = dto.Group;
            result.ResponsiblePerson = dto.ResponsiblePerson;
            result.Location = dto.Location;
            result.MarginalDirectLabor = dto.MarginalDirectLabor;
            result.MarginalIndirectLabor = dto.MarginalIndirectLabor;
            result.MarginalOtherLabor = dto.MarginalOtherLabor;
            result.MarginalDepreciationLabor = dto.MarginalDepreciationLabor;
            result.MarginalAllocationLabor = dto.MarginalAllocationLabor;
            result.FixedDirectLabor = dto.FixedDirectLabor;
            result.FixedIndirectLabor = dto.FixedIndirectLabor;
            result.FixedOtherLabor = dto.FixedOtherLabor;
            result.FixedDepreciationLabor = dto.FixedDepreciationLabor;
            result.FixedAllocationLabor = dto.FixedAllocationLabor;
            result.CostExtended = dto.CostExtended;
            result.ProcessingFullCost = dto.ProcessingFullCost;
            result.ProcessingOverhead = dto.ProcessingOverhead;
            result.ProcessingTimeTypeId = dto.ProcessingTimeTypeId;
            result.SetupTimeTypeId = dto.SetupTimeTypeId;
            result.PostProcessingFullCost = dto.PostProcessingFullCost;
            result.PostProcessingOverhead = dto.PostProcessingOverhead;
            result.PostProcessingTimeTypeId = dto.PostProcessingTimeTypeId;
            result.AuxiliaryFullCost = dto.AuxiliaryFullCost;
            result.AuxiliaryOverhead = dto.AuxiliaryOverhead;
            result.AuxiliaryTimeTypeId = dto.AuxiliaryTimeTypeId;
            result.PersonalCostActive = dto.PersonalCostActive;
            result.PersonalCostOverhead = dto.PersonalCostOverhead;
            result.PersonalCostFullCost = dto.PersonalCostFullCost;
            result.PersonalTimeTypeId = dto.PersonalTimeTypeId;
            result.CostValidFrom = dto.CostValidFrom;
            result.Outsourcing = dto.Outsourcing;
            result.TransitionTime = dto.TransitionTime;
            result.IsGroupResource = dto.IsGroupResource;
            result.CapacityCheckLimit = dto.CapacityCheckLimit;
            result.PoolLimit = dto.PoolLimit;
            result.MultiOrderOperation = dto.MultiOrderOperation;
            result.SingleUser = dto.SingleUser;
            result.SameStartEndTime = dto.SameStartEndTime;
            result.PreamblerId = dto.PreamblerId;
            result.Image1 = dto.Image1;
            result.Image2 = dto.Image2;
            result.Image3 = dto.Image3;
            // DocumentEntries is the structured form and wins when present. When it is null, the
            // raw Documents string sent by the client is stored as is.
            if (dto.DocumentEntries != null)
                dto.Documents = ResourceDocumentsCodec.Serialize(dto.DocumentEntries);
            result.Documents = dto.Documents;
            result.MinLotSize = dto.MinLotSize;
            result.MaxLotSize = dto.MaxLotSize;
            result.ApsView = dto.ApsView;
            result.CapacityPlanning = dto.CapacityPlanning;
            result.ColorId = dto.ColorId;
            result.OptimizedSort = dto.OptimizedSort;
            result.OptimizedId = dto.OptimizedId;
            result.Active = dto.Active;
            result.NotDivideTime = dto.NotDivideTime;
            result.BitmapId = dto.BitmapId;
            result.LayerPlan = dto.LayerPlan;
            result.BranchId = dto.BranchId;
            result.BranchName = dto.BranchName;
            result.UDF1 = dto.UDF1;
            result.UDF2 = dto.UDF2;
            result.UDF3 = dto.UDF3;
            result.UDF4 = dto.UDF4;
            result.UDF5 = dto.UDF5;
            result.UDF6 = dto.UDF6;
            result.UDF7 = dto.UDF7;
            result.UDF8 = dto.UDF8;
            result.UDF9 = dto.UDF9;
            result.UDF10 = dto.UDF10;
            result.UDF11 = dto.UDF11;
            result.UDF12 = dto.UDF12;
            result.UDF13 = dto.UDF13;
            result.UDF14 = dto.UDF14;
            result.UDF15 = dto.UDF15;
            result.Remark = dto.Remark;
            result.PurchaseOrderWarehouse = dto.PurchaseOrderWarehouse;
            result.WmsProductionLine = dto.WmsProductionLine;
            result.ModifiedTimestamp = now;
            result.ModifiedUser = currentUser;

            var reloadSql = translators.Translate((Expression<Func<ResourceDB, ResourceDB>>)(x => x), keyWhereClause.Sql);
            // Marks the timestamp as modified explicitly. The entity came from a raw SQL read, so
            // this makes sure the new concurrency token is written even if change tracking would
            // not otherwise pick it up.
            beasContext.Entry(result).Property(x => x.ModifiedTimestamp).IsModified = true;

            await SaveRecordWithConsumablesAsync(code.Trim(), dto.Consumables, currentUser, now);

            // Re-reads the row by key alone, so the returned values are the ones now stored. If
            // the read finds nothing, the in-memory entity is returned instead.
            result = (await sqlContext.ExecuteRawSingleAsync<ResourceDB>(reloadSql, keyWhereClause.Arguments)) ?? result;

            var updated = ExpressionCompileCache.CompileCached<Func<ResourceDB, ResourceDto>>(ResourceMapper.FromDbToDto).Invoke(result);
            updated.DocumentEntries = ResourceDocumentsCodec.Parse(updated.Documents);
            await ResourceDocumentAvailability.ApplyAsync(updated.DocumentEntries, sapAttachments);
            updated.Consumables = await LoadConsumablesAsync(code.Trim());

            return updated;
            }
            finally
            {
                // The SQL context was created by hand for this call rather than by the container,
                // so it is disposed here on every path, including failures.
                await sqlContext.DisposeAsync();
            }
        }
    }
}
