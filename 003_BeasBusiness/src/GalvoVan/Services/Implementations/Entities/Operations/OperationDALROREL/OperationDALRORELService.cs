/*
 * Reads, creates, updates and deletes the resource rows attached to an operation, which share one
 * table and are told apart by ResourceType. The four DTO kinds (tool, utility, parallel,
 * alternative) are each turned by a ToFields overload into one shared field set. Creation and
 * update therefore run through the same PersistCreateAsync and PersistUpdateAsync paths, which
 * validate, write the row and save once. Every create and update then reloads the row through the
 * matching Get method, so callers receive what the database holds. Saving an active alternative
 * with Alternative 1 deactivates the operation's other such alternatives in the same save.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Operation.OperationDALROREL;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.Operation.OperationDALROREL;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Operations.OperationDALROREL
{
    public class OperationDALRORELService : IOperationDALRORELRepository
    {
        // ResourceType literals.
        private const string TypeToolOrUtility = "W";
        /// <summary>
        /// Tools and utilities share TypeToolOrUtility and are split only by the linked tool
        /// master's type in GetTools and GetUtilities, while parallel and alternative rows each
        /// have their own ResourceType value.
        /// </summary>
        private const string TypeParallel = "A";
        private const string TypeAlternative = "R";

        /// <summary>
        /// Shared by all methods; entities loaded without AsNoTracking stay tracked, and their
        /// edits, together with added or removed rows, are written only by the next
        /// SaveChangesAsync.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public OperationDALRORELService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<OperationToolDto?> GetToolAsync(string operationCode, int toolPositionId)
        {
            // Looked up by operation code and position only; ResourceType is not checked, so a row
            // of any type at that key is mapped as a tool. The Tool navigation is loaded with the
            // row so the mapping can use it, and Invoke applies the mapper expression to the
            // loaded row in memory.
            OperationTUPADB? row = await beasContext.OperationTools
                .AsNoTracking()
                .AsExpandable()
                .Include(t => t.Tool)
                .FirstOrDefaultAsync(t => t.OperationCode == operationCode && t.ToolPositionId == toolPositionId);
            return row == null ? null : OperationDALRORELMapper.ToToolDto.Invoke(row);
        }

        public async Task<OperationUtilityDto?> GetUtilityAsync(string operationCode, int toolPositionId)
        {
            // Same lookup as GetToolAsync; only the mapper applied to the row differs.
            OperationTUPADB? row = await beasContext.OperationTools
                .AsNoTracking()
                .AsExpandable()
                .Include(t => t.Tool)
                .FirstOrDefaultAsync(t => t.OperationCode == operationCode && t.ToolPositionId == toolPositionId);
            return row == null ? null : OperationDALRORELMapper.ToUtilityDto.Invoke(row);
        }

        public async Task<OperationParallelDto?> GetParallelAsync(string operationCode, int toolPositionId)
        {
            // Parallel and alternative lookups load the Resource navigation instead of Tool.
            OperationTUPADB? row = await beasContext.OperationTools
                .AsNoTracking()
                .AsExpandable()
                .Include(t => t.Resource)
                .FirstOrDefaultAsync(t => t.OperationCode == operationCode && t.ToolPositionId == toolPositionId);
            return row == null ? null : OperationDALRORELMapper.ToParallelDto.Invoke(row);
        }

        public async Task<OperationAlternativeDto?> GetAlternativeAsync(string operationCode, int toolPositionId)
        {
            OperationTUPADB? row = await beasContext.OperationTools
                .AsNoTracking()
                .AsExpandable()
                .Include(t => t.Resource)
                .FirstOrDefaultAsync(t => t.OperationCode == operationCode && t.ToolPositionId == toolPositionId);
            return row == null ? null : OperationDALRORELMapper.ToAlternativeDto.Invoke(row);
        }

        public async Task<OperationToolDto?> CreateToolAsync(OperationToolDto dto, string currentUser)
        {
            // The new position id returned by PersistCreateAsync is used to reload the saved row,
            // so the result reflects database values; it is null only if the row cannot be found
            // again.
            int newId = await PersistCreateAsync(
                dto.OperationCode,
                TypeToolOrUtility,
                ToFields(dto),
                currentUser);
            return await GetToolAsync(dto.OperationCode, newId);
        }

        public async Task<OperationUtilityDto?> CreateUtilityAsync(OperationUtilityDto dto, string currentUser)
        {
            // Utilities are stored with the same ResourceType as tools; only the tool master's
            // type separates them in the list queries.
            int newId = await PersistCreateAsync(
                dto.OperationCode,
                TypeToolOrUtility,
                ToFields(dto),
                currentUser);
            return await GetUtilityAsync(dto.OperationCode, newId);
        }

        public async Task<OperationParallelDto?> CreateParallelAsync(OperationParallelDto dto, string currentUser)
        {
            int newId = await PersistCreateAsync(
                dto.OperationCode,
                TypeParallel,
                ToFields(dto),
                currentUser);
            return await GetParallelAsync(dto.OperationCode, newId);
        }

        public async Task<OperationAlternativeDto?> CreateAlternativeAsync(OperationAlternativeDto dto, string currentUser)
        {
            int newId = await PersistCreateAsync(
                dto.OperationCode,
                TypeAlternative,
                ToFields(dto),
                currentUser);
            return await GetAlternativeAsync(dto.OperationCode, newId);
        }

        public async Task<OperationToolDto?> UpdateToolAsync(string operationCode, int toolPositionId, OperationToolDto dto, string currentUser)
        {
            // The path parameters, not dto.OperationCode, select the row to change, and the
            // returned DTO is reloaded after saving.
            await PersistUpdateAsync(
                operationCode, toolPositionId, TypeToolOrUtility,
                ToFields(dto),
                currentUser);
            return await GetToolAsync(operationCode, toolPositionId);
        }

        public async Task<OperationUtilityDto?> UpdateUtilityAsync(string operationCode, int toolPositionId, OperationUtilityDto dto, string currentUser)
        {
            await PersistUpdateAsync(
                operationCode, toolPositionId, TypeToolOrUtility,
                ToFields(dto),
                currentUser);
            return await GetUtilityAsync(operationCode, toolPositionId);
        }

        public async Task<OperationParallelDto?> UpdateParallelAsync(string operationCode, int toolPositionId, OperationParallelDto dto, string currentUser)
        {
            // Passing TypeParallel also rewrites the row's ResourceType, so updating through this
            // method turns a row of any type into a parallel resource.
            await PersistUpdateAsync(
                operationCode, toolPositionId, TypeParallel,
                ToFields(dto),
                currentUser);
            return await GetParallelAsync(operationCode, toolPositionId);
        }

        public async Task<OperationAlternativeDto?> UpdateAlternativeAsync(string operationCode, int toolPositionId, OperationAlternativeDto dto, string currentUser)
        {
            await PersistUpdateAsync(
                operationCode, toolPositionId, TypeAlternative,
                ToFields(dto),
                currentUser);
            return await GetAlternativeAsync(operationCode, toolPositionId);
        }

        public async Task DeleteAsync(string operationCode, int toolPositionId, string currentUser)
        {
            // Loaded with tracking so Remove marks this instance for deletion; a missing key
            // raises EntityNotFoundException and nothing is saved.
            OperationTUPADB? existing = await beasContext.OperationTools
                .FirstOrDefaultAsync(t => t.OperationCode == operationCode && t.ToolPositionId == toolPositionId);
            if (existing == null)
            {
                throw new EntityNotFoundException("OPERATION_RESOURCE", operationCode, toolPositionId);
            }
            beasContext.OperationTools.Remove(existing);
            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Inputs are validated and the parent operation checked before the next position id is
        /// read, so no id is computed for rejected input. The entity is only added to the context
        /// here; it and any deactivated alternatives are committed by the single SaveChangesAsync
        /// at the end. Created and Modified audit fields both start with the same local time and
        /// user.
        /// </summary>
        private async Task<int> PersistCreateAsync(string operationCode, string resourceType, DalrorelFields f, string currentUser)
        {
            ValidateInputs(operationCode, f);
            await EnsureOperationExistsAsync(operationCode);

            int newToolPosId = await NextToolPositionIdAsync(operationCode);
            DateTime now = DateTime.Now;

            OperationTUPADB entity = new()
            {
                OperationCode = operationCode,
                ToolPositionId = newToolPosId,
                ResourceType = resourceType,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };
            ApplyFields(entity, f);
            beasContext.OperationTools.Add(entity);

            // Alternative is nullable, so a null value never triggers this; only an active row
            // with Alternative equal to 1 deactivates the others. The query sees database state,
            // not the still unsaved new row, and excludes the new position anyway.
            if (resourceType == TypeAlternative && f.IsActive && f.Alternative == 1)
            {
                await DeactivateOtherAlternativesAsync(operationCode, newToolPosId);
            }

            await beasContext.SaveChangesAsync();
            return newToolPosId;
        }

        /// <summary>
        /// Unlike creation, the parent operation is not checked; the row lookup itself fails with
        /// EntityNotFoundException if the key does not exist. CreatedTimestamp and CreatedUser are
        /// left untouched.
        /// </summary>
        private async Task PersistUpdateAsync(string operationCode, int toolPositionId, string resourceType, DalrorelFields f, string currentUser)
        {
            ValidateInputs(operationCode, f);
            // Position 0 is rejected before any query; rows created here get positions starting at
            // 1.
            if (toolPositionId == 0)
            {
                throw FieldValidationException.Required("ToolPositionId");
            }

            OperationTUPADB? existing = await beasContext.OperationTools
                .FirstOrDefaultAsync(t => t.OperationCode == operationCode && t.ToolPositionId == toolPositionId);
            if (existing == null)
            {
                throw new EntityNotFoundException("OPERATION_RESOURCE", operationCode, toolPositionId);
            }

            DateTime now = DateTime.Now;
            existing.ResourceType = resourceType;
            // ApplyFields copies every field, nulls included, so an update replaces the whole row
            // content rather than patching it; a null DTO field clears the stored value.
            ApplyFields(existing, f);
            existing.ModifiedTimestamp = now;
            existing.ModifiedUser = currentUser;

            // The row being updated is excluded by its position id, so it keeps the Active value
            // just applied while the operation's other active rows with Alternative 1 are switched
            // off.
            if (resourceType == TypeAlternative && f.IsActive && f.Alternative == 1)
            {
                await DeactivateOtherAlternativesAsync(operationCode, toolPositionId);
            }

            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Whitespace-only values count as missing. ToolCode is checked here because DalrorelFields
        /// declares it non-null without enforcing it.
        /// </summary>
        private static void ValidateInputs(string operationCode, DalrorelFields f)
        {
            if (string.IsNullOrWhiteSpace(operationCode))
            {
                throw FieldValidationException.Required("OperationCode");
            }

            if (string.IsNullOrWhiteSpace(f.ToolCode))
            {
                throw FieldValidationException.Required("ToolCode");
            }
        }

        /// <summary>
        /// Runs an untracked existence query, so no Operation entity is loaded into the context.
        /// </summary>
        private async Task EnsureOperationExistsAsync(string operationCode)
        {
            bool exists = await beasContext.Operations
                .AsNoTracking()
                .AnyAsync(o => o.Code == operationCode);
            if (!exists)
            {
                throw new EntityNotFoundException("OPERATION", operationCode);
            }
        }

        /// <summary>
        /// The cast to int? makes MaxAsync return null instead of throwing when the operation has
        /// no rows yet.
        /// </summary>
        private async Task<int> NextToolPositionIdAsync(string operationCode)
        {
            int? currentMax = await beasContext.OperationTools
                .AsNoTracking()
                .Where(t => t.OperationCode == operationCode)
                .MaxAsync(t => (int?)t.ToolPositionId);
            // Example: positions 1, 2 and 5 give 6, so gaps are not reused; no rows give 1.
            return (currentMax ?? 0) + 1;
        }

        /// <summary>
        /// Loads matching rows with tracking so that setting Active to 0 is written by the caller's
        /// SaveChangesAsync; nothing is saved here, so the deactivation and the caller's change are
        /// committed together or not at all.
        /// </summary>
        private async Task DeactivateOtherAlternativesAsync(string operationCode, int keepToolPositionId)
        {
            List<OperationTUPADB> others = await beasContext.OperationTools
                .Where(t =>
                    t.OperationCode == operationCode &&
                    t.ResourceType == TypeAlternative &&
                    t.Alternative == 1 &&
                    t.Active == 1 &&
                    t.ToolPositionId != keepToolPositionId)
                .ToListAsync();
            foreach (OperationTUPADB other in others)
            {
                other.Active = 0;
            }
        }

        /// <summary>
        /// Writes only the editable columns; keys, ResourceType and audit fields are set by the
        /// callers. IsActive is stored as 1 or 0.
        /// </summary>
        private static void ApplyFields(OperationTUPADB db, DalrorelFields f)
        {
            db.SortPosition = f.SortPosition;
            db.Active = f.IsActive ? 1 : 0;
            db.ToolCode = f.ToolCode;
            db.Quantity = f.Quantity;
            db.SetupTime = f.SetupTime;
            db.ProcessTime = f.ProcessTime;
            db.QuantityPer = f.QuantityPer;
            db.QuantityTimePer = f.QuantityTimePer;
            db.AdditionalInfo = f.AdditionalInfo;
            db.Count = f.Count;
            db.Yield = f.Yield;
            db.TimeTypeId = f.TimeTypeId;
            db.WaitTime = f.WaitTime;
            db.WaitTimeType = f.WaitTimeType;
            db.Share = f.Share;
            db.Alternative = f.Alternative;
            db.WorkGroupType = f.WorkGroupType;
            db.OptimizedId = f.OptimizedId;
            db.IgnoreOwnResourcePrice = f.IgnoreOwnResourcePrice;
            db.AllowManualChange = f.AllowManualChange;
            db.UDF1 = f.UDF1;
            db.UDF2 = f.UDF2;
            db.UDF3 = f.UDF3;
            db.UDF4 = f.UDF4;
            db.UDF5 = f.UDF5;
            db.UDF6 = f.UDF6;
            db.UDF7 = f.UDF7;
            db.UDF8 = f.UDF8;
            db.UDF9 = f.UDF9;
            db.UDF10 = f.UDF10;
            db.UDF11 = f.UDF11;
            db.UDF12 = f.UDF12;
            db.UDF13 = f.UDF13;
            db.UDF14 = f.UDF14;
            db.UDF15 = f.UDF15;
        }

        /// <summary>
        /// The four ToFields overloads copy identical member lists; the compiler picks one by the
        /// DTO's static type, which lets every DTO kind share the same persist path. A field added
        /// to the DTOs is only saved once it is added to each overload, to DalrorelFields and to
        /// ApplyFields.
        /// </summary>
        private static DalrorelFields ToFields(OperationToolDto d) => new()
        {
            SortPosition = d.SortPosition, IsActive = d.IsActive, ToolCode = d.ToolCode, Quantity = d.Quantity,
            SetupTime = d.SetupTime, ProcessTime = d.ProcessTime, QuantityPer = d.QuantityPer, QuantityTimePer = d.QuantityTimePer,
            AdditionalInfo = d.AdditionalInfo, Count = d.Count, Yield = d.Yield, TimeTypeId = d.TimeTypeId,
            WaitTime = d.WaitTime, WaitTimeType = d.WaitTimeType, Share = d.Share, Alternative = d.Alternative,
            WorkGroupType = d.WorkGroupType, OptimizedId = d.OptimizedId, IgnoreOwnResourcePrice = d.IgnoreOwnResourcePrice,
            AllowManualChange = d.AllowManualChange,
            UDF1 = d.UDF1, UDF2 = d.UDF2, UDF3 = d.UDF3, UDF4 = d.UDF4, UDF5 = d.UDF5, UDF6 = d.UDF6, UDF7 = d.UDF7, UDF8 = d.UDF8,
            UDF9 = d.UDF9, UDF10 = d.UDF10, UDF11 = d.UDF11, UDF12 = d.UDF12, UDF13 = d.UDF13, UDF14 = d.UDF14, UDF15 = d.UDF15
        };

        private static DalrorelFields ToFields(OperationUtilityDto d) => new()
        {
            SortPosition = d.SortPosition, IsActive = d.IsActive, ToolCode = d.ToolCode, Quantity = d.Quantity,
            SetupTime = d.SetupTime, ProcessTime = d.ProcessTime, QuantityPer = d.QuantityPer, QuantityTimePer = d.QuantityTimePer,
            AdditionalInfo = d.AdditionalInfo, Count = d.Count, Yield = d.Yield, TimeTypeId = d.TimeTypeId,
            WaitTime = d.WaitTime, WaitTimeType = d.WaitTimeType, Share = d.Share, Alternative = d.Alternative,
            WorkGroupType = d.WorkGroupType, OptimizedId = d.OptimizedId, IgnoreOwnResourcePrice = d.IgnoreOwnResourcePrice,
            AllowManualChange = d.AllowManualChange,
            UDF1 = d.UDF1, UDF2 = d.UDF2, UDF3 = d.UDF3, UDF4 = d.UDF4, UDF5 = d.UDF5, UDF6 = d.UDF6, UDF7 = d.UDF7, UDF8 = d.UDF8,
            UDF9 = d.UDF9, UDF10 = d.UDF10, UDF11 = d.UDF11, UDF12 = d.UDF12, UDF13 = d.UDF13, UDF14 = d.UDF14, UDF15 = d.UDF15
        };

        private static DalrorelFields ToFields(OperationParallelDto d) => new()
        {
            SortPosition = d.SortPosition, IsActive = d.IsActive, ToolCode = d.ToolCode, Quantity = d.Quantity,
            SetupTime = d.SetupTime, ProcessTime = d.ProcessTime, QuantityPer = d.QuantityPer, QuantityTimePer = d.QuantityTimePer,
            AdditionalInfo = d.AdditionalInfo, Count = d.Count, Yield = d.Yield, TimeTypeId = d.TimeTypeId,
            WaitTime = d.WaitTime, WaitTimeType = d.WaitTimeType, Share = d.Share, Alternative = d.Alternative,
            WorkGroupType = d.WorkGroupType, OptimizedId = d.OptimizedId, IgnoreOwnResourcePrice = d.IgnoreOwnResourcePrice,
            AllowManualChange = d.AllowManualChange,
            UDF1 = d.UDF1, UDF2 = d.UDF2, UDF3 = d.UDF3, UDF4 = d.UDF4, UDF5 = d.UDF5, UDF6 = d.UDF6, UDF7 = d.UDF7, UDF8 = d.UDF8,
            UDF9 = d.UDF9, UDF10 = d.UDF10, UDF11 = d.UDF11, UDF12 = d.UDF12, UDF13 = d.UDF13, UDF14 = d.UDF14, UDF15 = d.UDF15
        };

        private static DalrorelFields ToFields(OperationAlternativeDto d) => new()
        {
            SortPosition = d.SortPosition, IsActive = d.IsActive, ToolCode = d.ToolCode, Quantity = d.Quantity,
            SetupTime = d.SetupTime, ProcessTime = d.ProcessTime, QuantityPer = d.QuantityPer, QuantityTimePer = d.QuantityTimePer,
            AdditionalInfo = d.AdditionalInfo, Count = d.Count, Yield = d.Yield, TimeTypeId = d.TimeTypeId,
            WaitTime = d.WaitTime, WaitTimeType = d.WaitTimeType, Share = d.Share, Alternative = d.Alternative,
            WorkGroupType = d.WorkGroupType, OptimizedId = d.OptimizedId, IgnoreOwnResourcePrice = d.IgnoreOwnResourcePrice,
            AllowManualChange = d.AllowManualChange,
            UDF1 = d.UDF1, UDF2 = d.UDF2, UDF3 = d.UDF3, UDF4 = d.UDF4, UDF5 = d.UDF5, UDF6 = d.UDF6, UDF7 = d.UDF7, UDF8 = d.UDF8,
            UDF9 = d.UDF9, UDF10 = d.UDF10, UDF11 = d.UDF11, UDF12 = d.UDF12, UDF13 = d.UDF13, UDF14 = d.UDF14, UDF15 = d.UDF15
        };

        /// <summary>
        /// Common shape for the four DTO kinds, holding exactly the values ApplyFields writes.
        /// </summary>
        private sealed class DalrorelFields
        {
            public int? SortPosition { get; set; }
            public bool IsActive { get; set; }
            /// <summary>
            /// Initialised with null! to satisfy nullable analysis; ValidateInputs rejects a null
            /// or blank value before it is used.
            /// </summary>
            public string ToolCode { get; set; } = null!;
            public int? Quantity { get; set; }
            public decimal? SetupTime { get; set; }
            public decimal? ProcessTime { get; set; }
            public decimal? QuantityPer { get; set; }
            public int? QuantityTimePer { get; set; }
            public string? AdditionalInfo { get; set; }
            public decimal? Count { get; set; }
            public decimal? Yield { get; set; }
            public string? TimeTypeId { get; set; }
            public int? WaitTime { get; set; }
            public int? WaitTimeType { get; set; }
            public decimal? Share { get; set; }
            /// <summary>
            /// Read by the create and update paths: an active row whose ResourceType is
            /// TypeAlternative and whose Alternative is 1 deactivates the operation's other such
            /// rows.
            /// </summary>
            public int? Alternative { get; set; }
            public string? WorkGroupType { get; set; }
            public int? OptimizedId { get; set; }
            public int? IgnoreOwnResourcePrice { get; set; }
            public int? AllowManualChange { get; set; }
            public string? UDF1 { get; set; }
            public string? UDF2 { get; set; }
            public string? UDF3 { get; set; }
            public string? UDF4 { get; set; }
            public string? UDF5 { get; set; }
            public string? UDF6 { get; set; }
            public string? UDF7 { get; set; }
            public string? UDF8 { get; set; }
            public string? UDF9 { get; set; }
            public string? UDF10 { get; set; }
            public string? UDF11 { get; set; }
            public string? UDF12 { get; set; }
            public string? UDF13 { get; set; }
            public string? UDF14 { get; set; }
            public string? UDF15 { get; set; }
        }

        /// <summary>Tool master type (BEAS_WKZ.WKZTYP_ID) of a utility, see ToolDomain.TypeUtility.</summary>
        private const string ToolTypeUtility = "H";

        // ============================================================
        //  LISTS: tools are "W" rows whose tool master is not a utility ("H"), utilities the "H" ones
        // ============================================================
        private IQueryable<OperationTUPADB> Rows(string resourceType) =>
            beasContext.OperationTools.AsNoTracking().Where(t => t.ResourceType == resourceType);

        /// <summary>
        /// Rows with no linked tool master count as tools, so GetTools and GetUtilities together
        /// cover every TypeToolOrUtility row without overlap. Example: a row whose tool master type
        /// is ToolTypeUtility appears only in GetUtilities; one with any other type or no tool
        /// appears only in GetTools.
        /// </summary>
        public IQueryable<OperationToolDto> GetTools() =>
            Rows(TypeToolOrUtility).Where(t => t.Tool == null || t.Tool.ToolTypeId != ToolTypeUtility).Select(OperationDALRORELMapper.ToToolDto);

        public IQueryable<OperationUtilityDto> GetUtilities() =>
            Rows(TypeToolOrUtility).Where(t => t.Tool != null && t.Tool.ToolTypeId == ToolTypeUtility).Select(OperationDALRORELMapper.ToUtilityDto);

        /// <summary>
        /// The mapper is passed as an expression, so EF translates the projection into SQL and the
        /// query stays composable until it is enumerated.
        /// </summary>
        public IQueryable<OperationParallelDto> GetParallelResources() => Rows(TypeParallel).Select(OperationDALRORELMapper.ToParallelDto);

        /// <summary>
        /// Listed regardless of Active, so deactivated alternatives still appear.
        /// </summary>
        public IQueryable<OperationAlternativeDto> GetAlternativeResources() => Rows(TypeAlternative).Select(OperationDALRORELMapper.ToAlternativeDto);
    }
}
