/*
 * Reads and writes rows of the OperationTools set, which holds OperationTUPADB entities keyed by
 * operation code plus tool position id, and presents them as four DTO kinds: tool, utility,
 * parallel and alternative. Each Get method loads one row without tracking and maps it with a
 * compiled expression from OperationDALRORELMapper. Create and update first turn the caller's DTO
 * into one shared DalrorelFields bag. PersistCreateAsync or PersistUpdateAsync then validates it,
 * stamps ResourceType and audit columns, copies the fields with ApplyFields, may deactivate
 * competing alternatives, and saves once. The public method finally re-reads the row through its
 * matching Get method. Delete removes a row by the same key.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Operation.OperationDALROREL;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.Operation.OperationDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Operations.OperationDALROREL
{
    /// <summary>
    /// OperationDALROREL is a single physical table with a <c>Resource_Type</c> discriminator.
    /// The store exposes a per-type surface: each type gets its own create/update DTO.
    /// </summary>
    public class OperationDALRORELService : IOperationDALRORELRepository
    {
        /// <summary>
        /// Writes go through tracked queries on this context so that SaveChangesAsync picks up the
        /// changes; reads use AsNoTracking.
        /// </summary>
        private readonly BeasDbContext beasContext;

        // Resource_Type letters. W = Werkzeug (Tool) also covers Utility ("Hilfsmittel");
        // A = parallel resource; R = alternative resource.
        private const string TypeToolOrUtility = "W";
        /// <summary>
        /// Only TypeAlternative changes behaviour in the persist methods, where it can trigger the
        /// one-active-alternative rule; the other letters are just stored.
        /// </summary>
        private const string TypeParallel = "A";
        private const string TypeAlternative = "R";

        public OperationDALRORELService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        // ---------------- Tool ----------------

        public async Task<OperationToolDto?> GetToolAsync(string operationCode, int toolPositionId)
        {
            // AsExpandable lets LinqKit expand expressions in the query, and Include loads the
            // Tool navigation the mapper reads. The match uses code and position only, so a row of
            // any ResourceType with that key is returned.
            var e = await beasContext.OperationTools.AsNoTracking()
                .AsExpandable()
                .Include(t => t.Tool)
                .FirstOrDefaultAsync(t => t.OperationCode == operationCode && t.ToolPositionId == toolPositionId);
            // ToToolDto is an expression tree; Compile turns it into a delegate on every call, and
            // that delegate is applied in memory to the loaded entity. Null means no row has that
            // key.
            return e is null ? null : OperationDALRORELMapper.ToToolDto.Compile()(e);
        }

        // ---------------- Utility ("Hilfsmittel") ----------------

        public async Task<OperationUtilityDto?> GetUtilityAsync(string operationCode, int toolPositionId)
        {
            // Same key lookup as GetToolAsync, including the Tool navigation, but mapped with
            // ToUtilityDto.
            var e = await beasContext.OperationTools.AsNoTracking()
                .AsExpandable()
                .Include(t => t.Tool)
                .FirstOrDefaultAsync(t => t.OperationCode == operationCode && t.ToolPositionId == toolPositionId);
            return e is null ? null : OperationDALRORELMapper.ToUtilityDto.Compile()(e);
        }

        // ---------------- Parallel ("Arbeitsgang gleichzeitig") ----------------

        public async Task<OperationParallelDto?> GetParallelAsync(string operationCode, int toolPositionId)
        {
            // Parallel rows map from the Resource navigation instead of Tool, so Resource is the
            // one included here.
            var e = await beasContext.OperationTools.AsNoTracking()
                .AsExpandable()
                .Include(t => t.Resource)
                .FirstOrDefaultAsync(t => t.OperationCode == operationCode && t.ToolPositionId == toolPositionId);
            return e is null ? null : OperationDALRORELMapper.ToParallelDto.Compile()(e);
        }

        // ---------------- Alternative resource ("Alternative Ressource") ----------------

        public async Task<OperationAlternativeDto?> GetAlternativeAsync(string operationCode, int toolPositionId)
        {
            // Same query shape as GetParallelAsync with Resource included; only the mapper
            // differs.
            var e = await beasContext.OperationTools.AsNoTracking()
                .AsExpandable()
                .Include(t => t.Resource)
                .FirstOrDefaultAsync(t => t.OperationCode == operationCode && t.ToolPositionId == toolPositionId);
            return e is null ? null : OperationDALRORELMapper.ToAlternativeDto.Compile()(e);
        }

        // ---------------- Creates ----------------

        public async Task<OperationToolDto> CreateToolAsync(OperationToolDto dto, string currentUser)
        {
            // PersistCreateAsync returns the position id it assigned and has already saved. The
            // re-read therefore finds the row and returns it in its stored state with navigations
            // loaded, which is why the null-forgiving operator is applied.
            var newPos = await PersistCreateAsync(dto.OperationCode, TypeToolOrUtility, ToFields(dto), currentUser);
            return (await GetToolAsync(dto.OperationCode, newPos))!;
        }

        public async Task<OperationUtilityDto> CreateUtilityAsync(OperationUtilityDto dto, string currentUser)
        {
            // Utilities share the "W" type with tools, so only the DTO shape and the mapper tell
            // them apart.
            var newPos = await PersistCreateAsync(dto.OperationCode, TypeToolOrUtility, ToFields(dto), currentUser);
            return (await GetUtilityAsync(dto.OperationCode, newPos))!;
        }

        public async Task<OperationParallelDto> CreateParallelAsync(OperationParallelDto dto, string currentUser)
        {
            // Stored with type "A"; creating a parallel row never touches other rows.
            var newPos = await PersistCreateAsync(dto.OperationCode, TypeParallel, ToFields(dto), currentUser);
            return (await GetParallelAsync(dto.OperationCode, newPos))!;
        }

        public async Task<OperationAlternativeDto> CreateAlternativeAsync(OperationAlternativeDto dto, string currentUser)
        {
            // Stored with type "R". If the DTO is active with Alternative = 1, other active
            // alternatives of the operation are switched off in the same save.
            var newPos = await PersistCreateAsync(dto.OperationCode, TypeAlternative, ToFields(dto), currentUser);
            return (await GetAlternativeAsync(dto.OperationCode, newPos))!;
        }

        // ---------------- Updates ----------------

        public async Task<OperationToolDto> UpdateToolAsync(string operationCode, int toolPositionId,
            OperationToolDto dto, string currentUser)
        {
            // PersistUpdateAsync throws when the key is missing, so the re-read only runs for a
            // row that exists and has been saved.
            await PersistUpdateAsync(operationCode, toolPositionId, TypeToolOrUtility, ToFields(dto), currentUser);
            return (await GetToolAsync(operationCode, toolPositionId))!;
        }

        public async Task<OperationUtilityDto> UpdateUtilityAsync(string operationCode, int toolPositionId,
            OperationUtilityDto dto, string currentUser)
        {
            await PersistUpdateAsync(operationCode, toolPositionId, TypeToolOrUtility, ToFields(dto), currentUser);
            // Update re-reads through the utility mapper, even though the row is stored with the
            // same type as a tool.
            return (await GetUtilityAsync(operationCode, toolPositionId))!;
        }

        public async Task<OperationParallelDto> UpdateParallelAsync(string operationCode, int toolPositionId,
            OperationParallelDto dto, string currentUser)
        {
            await PersistUpdateAsync(operationCode, toolPositionId, TypeParallel, ToFields(dto), currentUser);
            // Rewrites ResourceType to "A" before the parallel mapper re-reads the row.
            return (await GetParallelAsync(operationCode, toolPositionId))!;
        }

        public async Task<OperationAlternativeDto> UpdateAlternativeAsync(string operationCode, int toolPositionId,
            OperationAlternativeDto dto, string currentUser)
        {
            await PersistUpdateAsync(operationCode, toolPositionId, TypeAlternative, ToFields(dto), currentUser);
            // Same single-active rule as create, with the updated row's own position excluded from
            // deactivation.
            return (await GetAlternativeAsync(operationCode, toolPositionId))!;
        }

        // ---------------- Delete ----------------

        public async Task DeleteAsync(string operationCode, int toolPositionId, string currentUser)
        {
            // The query is tracked because Remove needs an attached entity. No ResourceType filter
            // is applied, so any kind of row with this key is deleted, and a missing key throws
            // KeyNotFoundException.
            var e = await beasContext.OperationTools
                .FirstOrDefaultAsync(t => t.OperationCode == operationCode && t.ToolPositionId == toolPositionId)
                ?? throw new KeyNotFoundException($"Operation DALROREL {operationCode}/{toolPositionId} not found.");

            beasContext.OperationTools.Remove(e);
            await beasContext.SaveChangesAsync();
        }

        // ---------------- shared persistence ----------------

        private async Task<int> PersistCreateAsync(string operationCode, string resourceType, DalrorelFields f, string currentUser)
        {
            // Order matters: cheap input checks run before any query, and the parent operation is
            // confirmed before a position id is computed for it.
            ValidateInputs(operationCode, f);
            await EnsureOperationExistsAsync(operationCode);
            // The position is max + 1 over this operation's saved rows: existing positions 1, 2
            // and 5 give 6, and no rows gives 1.
            var newToolPosId = await NextToolPositionIdAsync(operationCode);
            // A single timestamp is used for both created and modified, so a new row starts with
            // equal values. DateTime.Now is local server time.
            var now = DateTime.Now;

            var e = new OperationTUPADB
            {
                OperationCode = operationCode,
                ToolPositionId = newToolPosId,
                ResourceType = resourceType,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };
            // Keys, type and audit columns are set above; ApplyFields then fills every remaining
            // mapped column from the field bag.
            ApplyFields(e, f);
            beasContext.OperationTools.Add(e);

            // Deactivation runs before SaveChangesAsync so that the new row and the switched-off
            // rows are written in one save. The new row is not yet in the database, so the query
            // cannot return it anyway.
            if (resourceType == TypeAlternative && f.IsActive && f.Alternative == 1)
                await DeactivateOtherAlternativesAsync(operationCode, newToolPosId);

            await beasContext.SaveChangesAsync();
            return newToolPosId;
        }

        private async Task PersistUpdateAsync(string operationCode, int toolPositionId, string resourceType, DalrorelFields f, string currentUser)
        {
            ValidateInputs(operationCode, f);
            // Position 0 is rejected because created positions start at 1, so 0 can never name a
            // stored row.
            if (toolPositionId == 0) throw new ArgumentException("ToolPositionId is required.");

            // Tracked load: the property assignments below become the UPDATE issued by
            // SaveChangesAsync.
            var e = await beasContext.OperationTools
                .FirstOrDefaultAsync(t => t.OperationCode == operationCode && t.ToolPositionId == toolPositionId)
                ?? throw new KeyNotFoundException($"Operation DALROREL {operationCode}/{toolPositionId} not found.");

            var now = DateTime.Now;
            // Whatever kind the row had before is overwritten, so updating through another kind's
            // method turns the row into that kind.
            e.ResourceType = resourceType;        // defensive: keep type aligned with route
            // Every mapped column is overwritten, so a null in the DTO clears the stored value.
            // Created timestamp and user are left untouched.
            ApplyFields(e, f);
            e.ModifiedTimestamp = now;
            e.ModifiedUser = currentUser;

            // Example: rows 2 and 4 are active alternatives; updating 4 as active with Alternative
            // = 1 sets row 2's Active to 0 in the same save.
            if (resourceType == TypeAlternative && f.IsActive && f.Alternative == 1)
                await DeactivateOtherAlternativesAsync(operationCode, toolPositionId);

            await beasContext.SaveChangesAsync();
        }

        private static void ValidateInputs(string operationCode, DalrorelFields f)
        {
            // Whitespace-only strings count as missing, so "  " is rejected like null or empty.
            if (string.IsNullOrWhiteSpace(operationCode)) throw new ArgumentException("OperationCode is required.");
            if (string.IsNullOrWhiteSpace(f.ToolCode)) throw new ArgumentException("ToolCode (Wkz_Id) is required.");
        }

        private async Task EnsureOperationExistsAsync(string operationCode)
        {
            // Only create checks the parent. Update relies on the existing child row, whose lookup
            // already fails for an unknown code.
            var exists = await beasContext.Operations.AsNoTracking().AnyAsync(o => o.Code == operationCode);
            if (!exists) throw new KeyNotFoundException($"Parent operation '{operationCode}' not found.");
        }

        private async Task<int> NextToolPositionIdAsync(string operationCode)
        {
            // Casting to int? makes MaxAsync return null over an empty set instead of throwing,
            // and ?? 0 turns that into 0.
            var maxPos = await beasContext.OperationTools.AsNoTracking()
                .Where(t => t.OperationCode == operationCode)
                .MaxAsync(t => (int?)t.ToolPositionId) ?? 0;
            return maxPos + 1;
        }

        /// <summary>
        /// Deactivates every other active alternative of the operation, so only one alternative
        /// stays active per operation.
        /// </summary>
        private async Task DeactivateOtherAlternativesAsync(string operationCode, int keepToolPositionId)
        {
            // The query is tracked and the method does not save, so the Active = 0 changes are
            // only written by the caller's SaveChangesAsync. Rows with another Alternative value
            // or already inactive are left as they are.
            var others = await beasContext.OperationTools
                .Where(t => t.OperationCode == operationCode
                            && t.ResourceType == TypeAlternative
                            && t.Alternative == 1
                            && t.Active == 1
                            && t.ToolPositionId != keepToolPositionId)
                .ToListAsync();

            foreach (var o in others) o.Active = 0;
        }

        // ---------------- field <-> entity mapping ----------------

        private static void ApplyFields(OperationTUPADB db, DalrorelFields f)
        {
            // Plain overwrite of each column; apart from Active, the bag's values are written
            // unchanged.
            db.SortPosition = f.SortPosition;
            // The column stores activity as an int: true becomes 1 and false becomes 0.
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
            // Alternative is copied as given; the value 1 together with IsActive is what the
            // persist methods test for the single-active rule.
            db.Alternative = f.Alternative;
            db.WorkGroupType = f.WorkGroupType;
            db.OptimizedId = f.OptimizedId;
            db.IgnoreOwnResourcePrice = f.IgnoreOwnResourcePrice;
            db.AllowManualChange = f.AllowManualChange;
            // All fifteen user-defined fields are copied, including nulls.
            db.UDF1 = f.UDF1; db.UDF2 = f.UDF2; db.UDF3 = f.UDF3; db.UDF4 = f.UDF4; db.UDF5 = f.UDF5;
            db.UDF6 = f.UDF6; db.UDF7 = f.UDF7; db.UDF8 = f.UDF8; db.UDF9 = f.UDF9; db.UDF10 = f.UDF10;
            db.UDF11 = f.UDF11; db.UDF12 = f.UDF12; db.UDF13 = f.UDF13; db.UDF14 = f.UDF14; db.UDF15 = f.UDF15;
        }

        /// <summary>
        /// All four ToFields overloads copy the same property list by name. A new column must be
        /// added to DalrorelFields, ApplyFields and each overload, or it is silently dropped on
        /// writes.
        /// </summary>
        private static DalrorelFields ToFields(OperationToolDto d) => new()
        {
            SortPosition = d.SortPosition, IsActive = d.IsActive, ToolCode = d.ToolCode, Quantity = d.Quantity,
            SetupTime = d.SetupTime, ProcessTime = d.ProcessTime, QuantityPer = d.QuantityPer,
            QuantityTimePer = d.QuantityTimePer, AdditionalInfo = d.AdditionalInfo, Count = d.Count,
            Yield = d.Yield, TimeTypeId = d.TimeTypeId, WaitTime = d.WaitTime, WaitTimeType = d.WaitTimeType,
            Share = d.Share, Alternative = d.Alternative, WorkGroupType = d.WorkGroupType, OptimizedId = d.OptimizedId,
            IgnoreOwnResourcePrice = d.IgnoreOwnResourcePrice, AllowManualChange = d.AllowManualChange,
            UDF1 = d.UDF1, UDF2 = d.UDF2, UDF3 = d.UDF3, UDF4 = d.UDF4, UDF5 = d.UDF5,
            UDF6 = d.UDF6, UDF7 = d.UDF7, UDF8 = d.UDF8, UDF9 = d.UDF9, UDF10 = d.UDF10,
            UDF11 = d.UDF11, UDF12 = d.UDF12, UDF13 = d.UDF13, UDF14 = d.UDF14, UDF15 = d.UDF15
        };

        /// <summary>
        /// Identical copy for the utility DTO; nothing is specific to utilities here.
        /// </summary>
        private static DalrorelFields ToFields(OperationUtilityDto d) => new()
        {
            SortPosition = d.SortPosition, IsActive = d.IsActive, ToolCode = d.ToolCode, Quantity = d.Quantity,
            SetupTime = d.SetupTime, ProcessTime = d.ProcessTime, QuantityPer = d.QuantityPer,
            QuantityTimePer = d.QuantityTimePer, AdditionalInfo = d.AdditionalInfo, Count = d.Count,
            Yield = d.Yield, TimeTypeId = d.TimeTypeId, WaitTime = d.WaitTime, WaitTimeType = d.WaitTimeType,
            Share = d.Share, Alternative = d.Alternative, WorkGroupType = d.WorkGroupType, OptimizedId = d.OptimizedId,
            IgnoreOwnResourcePrice = d.IgnoreOwnResourcePrice, AllowManualChange = d.AllowManualChange,
            UDF1 = d.UDF1, UDF2 = d.UDF2, UDF3 = d.UDF3, UDF4 = d.UDF4, UDF5 = d.UDF5,
            UDF6 = d.UDF6, UDF7 = d.UDF7, UDF8 = d.UDF8, UDF9 = d.UDF9, UDF10 = d.UDF10,
            UDF11 = d.UDF11, UDF12 = d.UDF12, UDF13 = d.UDF13, UDF14 = d.UDF14, UDF15 = d.UDF15
        };

        /// <summary>
        /// Identical copy for the parallel DTO; its ToolCode still has to be non-blank to pass
        /// ValidateInputs.
        /// </summary>
        private static DalrorelFields ToFields(OperationParallelDto d) => new()
        {
            SortPosition = d.SortPosition, IsActive = d.IsActive, ToolCode = d.ToolCode, Quantity = d.Quantity,
            SetupTime = d.SetupTime, ProcessTime = d.ProcessTime, QuantityPer = d.QuantityPer,
            QuantityTimePer = d.QuantityTimePer, AdditionalInfo = d.AdditionalInfo, Count = d.Count,
            Yield = d.Yield, TimeTypeId = d.TimeTypeId, WaitTime = d.WaitTime, WaitTimeType = d.WaitTimeType,
            Share = d.Share, Alternative = d.Alternative, WorkGroupType = d.WorkGroupType, OptimizedId = d.OptimizedId,
            IgnoreOwnResourcePrice = d.IgnoreOwnResourcePrice, AllowManualChange = d.AllowManualChange,
            UDF1 = d.UDF1, UDF2 = d.UDF2, UDF3 = d.UDF3, UDF4 = d.UDF4, UDF5 = d.UDF5,
            UDF6 = d.UDF6, UDF7 = d.UDF7, UDF8 = d.UDF8, UDF9 = d.UDF9, UDF10 = d.UDF10,
            UDF11 = d.UDF11, UDF12 = d.UDF12, UDF13 = d.UDF13, UDF14 = d.UDF14, UDF15 = d.UDF15
        };

        /// <summary>
        /// Identical copy for the alternative DTO; its IsActive and Alternative feed the
        /// deactivation check.
        /// </summary>
        private static DalrorelFields ToFields(OperationAlternativeDto d) => new()
        {
            SortPosition = d.SortPosition, IsActive = d.IsActive, ToolCode = d.ToolCode, Quantity = d.Quantity,
            SetupTime = d.SetupTime, ProcessTime = d.ProcessTime, QuantityPer = d.QuantityPer,
            QuantityTimePer = d.QuantityTimePer, AdditionalInfo = d.AdditionalInfo, Count = d.Count,
            Yield = d.Yield, TimeTypeId = d.TimeTypeId, WaitTime = d.WaitTime, WaitTimeType = d.WaitTimeType,
            Share = d.Share, Alternative = d.Alternative, WorkGroupType = d.WorkGroupType, OptimizedId = d.OptimizedId,
            IgnoreOwnResourcePrice = d.IgnoreOwnResourcePrice, AllowManualChange = d.AllowManualChange,
            UDF1 = d.UDF1, UDF2 = d.UDF2, UDF3 = d.UDF3, UDF4 = d.UDF4, UDF5 = d.UDF5,
            UDF6 = d.UDF6, UDF7 = d.UDF7, UDF8 = d.UDF8, UDF9 = d.UDF9, UDF10 = d.UDF10,
            UDF11 = d.UDF11, UDF12 = d.UDF12, UDF13 = d.UDF13, UDF14 = d.UDF14, UDF15 = d.UDF15
        };

        /// <summary>
        /// Normalized, type-agnostic field bag; every field here maps 1:1 onto an
        /// <see cref="OperationTUPADB"/> column.
        /// </summary>
        private sealed class DalrorelFields
        {
            public int? SortPosition { get; set; }
            /// <summary>
            /// A bool here, converted to the entity's int Active column in ApplyFields.
            /// </summary>
            public bool IsActive { get; set; }
            /// <summary>
            /// Declared non-null with null!; ValidateInputs rejects null or blank values before any
            /// write.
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
            /// Nullable, so a null never equals 1 and never triggers deactivation of other
            /// alternatives.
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
    }
}
