/*
 * Updates one resource, found by its code, and returns it as freshly read from the database. A SQL
 * query context and its translators turn a key filter into a WHERE clause, optionally extended
 * with the client's timestamp, and the row is selected with FOR UPDATE. After validation every
 * editable field is copied from the DTO, and the row is saved together with its consumables under
 * one shared timestamp. The row is then re-read by key alone and mapped back, with its document
 * entries and consumables attached. The SQL context is created at the start and disposed in the
 * finally block whatever happens.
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
        public async Task<ResourceDto> UpdateAsync(string code, ResourceDto dto, string? currentUser)
        {
            // ModifiedTimestamp last loaded by the client, used as the concurrency token.
            var hasClientModifiedDate = dto.ModifiedDate.HasValue;

            // The context and the translators come from the same scope pair, and the context must
            // be initialized before either is used to translate or run queries.
            var scopes = Infrastructure.System.Query.RequestQueryHints.CreateScopes(Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance<Infrastructure.System.Query.Sql.SqlMemberQueryContext>(activeScopeContext.RootServicesOrThrow));
            var sqlContext = (Infrastructure.System.Query.Sql.SqlMemberQueryContext)scopes.Context;
            var translators = scopes.Translators;
            await sqlContext.EnsureInitializedAsync();

            // The member model of ResourceDB is the entity that both the key query and the reload
            // query are translated against.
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
                // Collects the SQL parameters produced when the code filter is built, so they
                // travel with the translated WHERE clause.
                var parameters = new List<QueryProtocolConnectionParameter>();
                memberQuery.Filter = new FilterModel((Expression<Func<ResourceDB, bool>>)(x =>
                                       x.Code == code))
                                   .Build(parameters);

                var whereClause = translators.Translate(memberQuery);
                // The key-only clause is kept apart because the reload after saving must not
                // include the timestamp condition: the save changes ModifiedTimestamp, so the old
                // value would no longer match.
                keyWhereClause = whereClause;

                if (hasClientModifiedDate)
                {
                    // The added condition names the alias "ResourceDB_1", so it relies on the
                    // translator giving the table that alias. The client timestamp becomes one
                    // more argument appended after the key arguments.
                    whereClause = new SqlBlockModel
                    {
                        Sql =
                            (whereClause.Sql ?? string.Empty) +
                            " AND \"ResourceDB_1\".\"ModifiedTimestamp\" IS NOT DISTINCT FROM @cM",
                        Arguments = [.. whereClause.Arguments, new QueryProtocolConnectionParameter(dto.ModifiedDate!.Value)],
                    };
                }

                var selectSql = translators.Translate((Expression<Func<ResourceDB, ResourceDB>>)(x => x), whereClause.Sql);

                // FOR UPDATE asks the database to lock the selected row for the rest of the
                // surrounding work.
                result = await sqlContext.ExecuteRawSingleAsync<ResourceDB>(
                    selectSql + " FOR UPDATE",
                    whereClause.Arguments);
            }

            // Null when no row has this code, or, when a client timestamp was sent, when the
            // stored timestamp differs from it.
            if (result == null)
            {
                throw new KeyNotFoundException($"Resource {code} was not found.");
            }

            // Validation runs on a domain object built from the DTO, so invalid input throws
            // before any field of the loaded row is changed.
            ResourceMapper.FromDtoToDomain(dto).Validate();

            // A mismatch is reported with the user and time of the last stored change.
            if (hasClientModifiedDate && dto.ModifiedDate!.Value != result.ModifiedTimestamp)
                throw new ConflictException(
                    "The resource was changed by another user since it was loaded. Reload it before saving.",
                    result.ModifiedUser,
                    result.ModifiedTimestamp);

            // Checked after the row is locked and before any field is copied; the trimmed code is
            // passed as the code to exclude.
            await ValidatePlaceholderInvariantsAsync(dto, excludeCode: code.Trim());

            // Local time, used both for ModifiedTimestamp and for the consumables save, so both
            // carry the same stamp.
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
            // When structured entries are sent, they replace the raw Documents text. When
            // DocumentEntries is null, the Documents string is stored exactly as the client sent
            // it.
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

            // The reload query is built from the key-only clause, so it finds the row by code even
            // though its timestamp is about to change.
            var reloadSql = translators.Translate((Expression<Func<ResourceDB, ResourceDB>>)(x => x), keyWhereClause.Sql);
            // Flags the timestamp as changed on the beasContext entry of this row, so the save
            // writes the new value.
            beasContext.Entry(result).Property(x => x.ModifiedTimestamp).IsModified = true;

            // The trimmed code and the same now value are handed to the save that also writes the
            // consumables.
            await SaveRecordWithConsumablesAsync(code.Trim(), dto.Consumables, currentUser, now);

            // If the reload finds nothing, the in-memory row with the values just assigned is
            // mapped instead.
            result = (await sqlContext.ExecuteRawSingleAsync<ResourceDB>(reloadSql, keyWhereClause.Arguments)) ?? result;

            // The mapping expression is compiled once and reused from the cache on later calls.
            var updated = ExpressionCompileCache.CompileCached<Func<ResourceDB, ResourceDto>>(ResourceMapper.FromDbToDto).Invoke(result);
            // Document entries are parsed from the stored text, not taken from the request, so the
            // response reflects what was actually saved.
            updated.DocumentEntries = ResourceDocumentsCodec.Parse(updated.Documents);
            await ResourceDocumentAvailability.ApplyAsync(updated.DocumentEntries, sapAttachments);
            // Consumables are read back from the database rather than echoed from the DTO.
            updated.Consumables = await LoadConsumablesAsync(code.Trim());

            return updated;
            }
            finally
            {
                // Runs on every exit, including KeyNotFoundException, ConflictException and
                // validation failures, so the query context is never left open.
                await sqlContext.DisposeAsync();
            }
        }
    }
}
