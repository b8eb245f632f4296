/*
 * Creates, updates, deletes and reads the tool, utility, parallel and alternative rows attached to
 * a work order operation. All four kinds live in the one WorkOrderRoutingTools set and are told
 * apart by ResourceType. Each Create and Update method passes its type constant, plus a delegate
 * that copies the DTO's own fields through WorkOrderRoutingDALRORELMapper, to PersistCreateAsync
 * or PersistUpdateAsync, then re-reads the row through the matching Get method. Every write
 * validates keys, checks that the position and operation can still be changed and checks the tool
 * or resource code before touching the context. Everything runs on the one injected BeasDbContext,
 * with a single SaveChangesAsync per write.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderRoutingDALROREL
{
    public partial class WorkOrderRoutingDALRORELService : IWorkOrderRoutingDALRORELRepository
    {
        /// <summary>
        /// ResourceType values written to and filtered on WorkOrderRoutingTools. Tools and
        /// utilities share the first value and are separated only in the list queries by their tool
        /// master's type. Rows of the other two types have their codes checked against Resources
        /// rather than Tools.
        /// </summary>
        private const string TypeToolOrUtility = "W";
        private const string TypeParallel = "A";
        private const string TypeAlternative = "R";

        /// <summary>
        /// Shared by every method. Reads use AsNoTracking except the row lookups in update and
        /// delete and the alternative search, whose entities must be tracked so the following
        /// SaveChangesAsync writes their changes.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public WorkOrderRoutingDALRORELService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Returns the row re-read by key with the position id PersistCreateAsync assigned, so the
        /// caller sees what was stored rather than the incoming DTO.
        /// </summary>
        public async Task<WorkOrderRoutingToolDto> CreateToolAsync(WorkOrderRoutingToolDto dto, string currentUser)
        {
            int newToolPosId = await PersistCreateAsync(
                dto.DocEntry, dto.LineNumber, dto.PosId, TypeToolOrUtility,
                dto.ToolCode, dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);

            return await GetToolAsync(dto.DocEntry, dto.LineNumber, dto.PosId, newToolPosId);
        }

        /// <summary>
        /// Takes the same path and ResourceType as CreateToolAsync; a utility differs only in the
        /// mapper overload that fills the row and the DTO shape the read-back produces.
        /// </summary>
        public async Task<WorkOrderRoutingUtilityDto> CreateUtilityAsync(WorkOrderRoutingUtilityDto dto, string currentUser)
        {
            int newToolPosId = await PersistCreateAsync(
                dto.DocEntry, dto.LineNumber, dto.PosId, TypeToolOrUtility,
                dto.ToolCode, dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);

            return await GetUtilityAsync(dto.DocEntry, dto.LineNumber, dto.PosId, newToolPosId);
        }

        public async Task<WorkOrderRoutingParallelDto> CreateParallelAsync(WorkOrderRoutingParallelDto dto, string currentUser)
        {
            int newToolPosId = await PersistCreateAsync(
                dto.DocEntry, dto.LineNumber, dto.PosId, TypeParallel,
                dto.ToolCode, dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);

            return await GetParallelAsync(dto.DocEntry, dto.LineNumber, dto.PosId, newToolPosId);
        }

        /// <summary>
        /// When the new alternative is active and its Alternative flag is 1, PersistCreateAsync
        /// also clears Active on the operation's other such alternatives in the same save.
        /// </summary>
        public async Task<WorkOrderRoutingAlternativeDto> CreateAlternativeAsync(WorkOrderRoutingAlternativeDto dto, string currentUser)
        {
            int newToolPosId = await PersistCreateAsync(
                dto.DocEntry, dto.LineNumber, dto.PosId, TypeAlternative,
                dto.ToolCode, dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);

            return await GetAlternativeAsync(dto.DocEntry, dto.LineNumber, dto.PosId, newToolPosId);
        }

        /// <summary>
        /// The key comes from the arguments, not from the DTO, and the row is re-read by that same
        /// key after saving.
        /// </summary>
        public async Task<WorkOrderRoutingToolDto> UpdateToolAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingToolDto dto, string currentUser)
        {
            await PersistUpdateAsync(
                docEntry, lineNumber, posId, toolPositionId, TypeToolOrUtility,
                dto.ToolCode, dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);

            return await GetToolAsync(docEntry, lineNumber, posId, toolPositionId);
        }

        public async Task<WorkOrderRoutingUtilityDto> UpdateUtilityAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingUtilityDto dto, string currentUser)
        {
            await PersistUpdateAsync(
                docEntry, lineNumber, posId, toolPositionId, TypeToolOrUtility,
                dto.ToolCode, dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);

            return await GetUtilityAsync(docEntry, lineNumber, posId, toolPositionId);
        }

        public async Task<WorkOrderRoutingParallelDto> UpdateParallelAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingParallelDto dto, string currentUser)
        {
            await PersistUpdateAsync(
                docEntry, lineNumber, posId, toolPositionId, TypeParallel,
                dto.ToolCode, dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);

            return await GetParallelAsync(docEntry, lineNumber, posId, toolPositionId);
        }

        public async Task<WorkOrderRoutingAlternativeDto> UpdateAlternativeAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingAlternativeDto dto, string currentUser)
        {
            await PersistUpdateAsync(
                docEntry, lineNumber, posId, toolPositionId, TypeAlternative,
                dto.ToolCode, dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);

            return await GetAlternativeAsync(docEntry, lineNumber, posId, toolPositionId);
        }

        /// <summary>
        /// Existence is checked before changeability, so a missing row reports not found even on a
        /// closed position. The lookup is by key only, so a row of any ResourceType is removed.
        /// </summary>
        public async Task DeleteAsync(int docEntry, int lineNumber, int posId, int toolPositionId, string currentUser)
        {
            var db = await beasContext.WorkOrderRoutingTools.FirstOrDefaultAsync(
                t => t.DocEntry == docEntry && t.LineNumber == lineNumber && t.PosId == posId && t.ToolPositionId == toolPositionId);

            if (db == null)
            {
                throw new EntityNotFoundException("WORK_ORDER_OPERATION_RESOURCE", docEntry, lineNumber, posId, toolPositionId);
            }

            // Throws if the position is missing, closed or not modifiable, or if the operation is
            // closed; the row stays in place.
            await EnsureOperationChangeableAsync(docEntry, lineNumber, posId);

            beasContext.WorkOrderRoutingTools.Remove(db);
            await beasContext.SaveChangesAsync();
        }

        private async Task<int> PersistCreateAsync(
            int docEntry,
            int lineNumber,
            int posId,
            string resourceType,
            string toolCode,
            bool isActive,
            int? alternativeFlag,
            Action<WorkOrderRoutingTUPADB> applyFields,
            string currentUser)
        {
            // Order matters. Input checks come first, then operation existence, which is needed
            // because EnsureOperationChangeableAsync lets an absent operation pass, then
            // changeability, then the code lookup. Any failure throws before anything is added to
            // the context.
            ValidateInputs(docEntry, posId, toolCode);
            await EnsureOperationExistsAsync(docEntry, lineNumber, posId);
            await EnsureOperationChangeableAsync(docEntry, lineNumber, posId);
            await EnsureToolExistsAsync(resourceType, toolCode);

            // Computed from stored rows only, before the new entity is added, so it does not count
            // itself.
            int newToolPosId = await NextToolPositionIdAsync(docEntry, lineNumber, posId);
            DateTime now = DateTime.Now;

            // Keys and audit stamps are set first from one captured time, so a new row's created
            // and modified timestamps are equal.
            var db = new WorkOrderRoutingTUPADB
            {
                DocEntry = docEntry,
                LineNumber = lineNumber,
                PosId = posId,
                ToolPositionId = newToolPosId,
                ResourceType = resourceType,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser,
            };

            // Copies the DTO-specific fields onto the entity before it is added to the context.
            applyFields(db);
            beasContext.WorkOrderRoutingTools.Add(db);

            // Deactivation is only queued on tracked entities here; the SaveChangesAsync below
            // writes the new row and the deactivated ones in one call.
            if (resourceType == TypeAlternative && isActive && alternativeFlag == 1)
            {
                await DeactivateOtherAlternativesAsync(docEntry, lineNumber, posId, newToolPosId);
            }

            await beasContext.SaveChangesAsync();
            return newToolPosId;
        }

        private async Task PersistUpdateAsync(
            int docEntry,
            int lineNumber,
            int posId,
            int toolPositionId,
            string resourceType,
            string toolCode,
            bool isActive,
            int? alternativeFlag,
            Action<WorkOrderRoutingTUPADB> applyFields,
            string currentUser)
        {
            ValidateInputs(docEntry, posId, toolCode);

            // Create derives the position id itself, but update needs it from the caller; 0 is
            // treated as not supplied.
            if (toolPositionId == 0)
            {
                throw FieldValidationException.Required("ToolPositionId");
            }

            // There is no EnsureOperationExistsAsync call here; a missing row is reported by the
            // lookup below.
            await EnsureOperationChangeableAsync(docEntry, lineNumber, posId);
            await EnsureToolExistsAsync(resourceType, toolCode);

            var db = await beasContext.WorkOrderRoutingTools.FirstOrDefaultAsync(
                t => t.DocEntry == docEntry && t.LineNumber == lineNumber && t.PosId == posId && t.ToolPositionId == toolPositionId);

            if (db == null)
            {
                throw new EntityNotFoundException("WORK_ORDER_OPERATION_RESOURCE", docEntry, lineNumber, posId, toolPositionId);
            }

            // ResourceType is overwritten with the caller's type. Updating a row through a
            // different Update method therefore changes its kind.
            db.ResourceType = resourceType;
            applyFields(db);
            // Audit fields are set after applyFields, so they record this update whatever the
            // delegate assigned.
            db.ModifiedTimestamp = DateTime.Now;
            db.ModifiedUser = currentUser;

            if (resourceType == TypeAlternative && isActive && alternativeFlag == 1)
            {
                await DeactivateOtherAlternativesAsync(docEntry, lineNumber, posId, toolPositionId);
            }

            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Zero counts as missing for both keys, and a null, empty or whitespace code is rejected.
        /// lineNumber is not checked, so 0 passes on to the lookups.
        /// </summary>
        private static void ValidateInputs(int docEntry, int posId, string toolCode)
        {
            if (docEntry == 0)
            {
                throw FieldValidationException.Required("DocEntry");
            }

            if (posId == 0)
            {
                throw FieldValidationException.Required("PosId");
            }

            if (string.IsNullOrWhiteSpace(toolCode))
            {
                throw FieldValidationException.Required("ToolCode");
            }
        }

        /// <summary>
        /// Needed because EnsureOperationChangeableAsync only rejects an operation that exists and
        /// is closed, and would let a missing one through.
        /// </summary>
        private async Task EnsureOperationExistsAsync(int docEntry, int lineNumber, int posId)
        {
            bool exists = await beasContext.WorkOrderRoutings
                .AsNoTracking()
                .AnyAsync(o => o.DocEntry == docEntry && o.LineNumber == lineNumber && o.PosId == posId);

            if (!exists)
            {
                throw new EntityNotFoundException("WORK_ORDER_OPERATION", docEntry, lineNumber, posId);
            }
        }

        /// <summary>
        /// The code is trimmed before comparison, so " X " is looked up as "X". The first type
        /// checks Tools and every other type checks Resources. An unknown code throws
        /// ArgumentException naming the trimmed code.
        /// </summary>
        private async Task EnsureToolExistsAsync(string resourceType, string toolCode)
        {
            string code = (toolCode ?? string.Empty).Trim();

            if (code.Length == 0)
            {
                return;
            }

            bool exists;
            if (resourceType == TypeToolOrUtility)
            {
                exists = await beasContext.Tools
                    .AsNoTracking()
                    .AnyAsync(t => t.Code == code);
            }
            else
            {
                exists = await beasContext.Resources
                    .AsNoTracking()
                    .AnyAsync(r => r.Code == code);
            }

            if (!exists)
            {
                throw new ArgumentException($"'{code}' does not exist.");
            }
        }

        /// <summary>
        /// Takes the first position matching docEntry and lineNumber. It rejects a missing position
        /// as not found, and a closed or locked position or a closed operation with
        /// InvalidOperationException. The operation check uses AnyAsync on Closed, so a missing
        /// operation passes.
        /// </summary>
        private async Task EnsureOperationChangeableAsync(int docEntry, int lineNumber, int posId)
        {
            var posMeta = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber)
                .Select(p => new { p.Closed, p.CanModifyWo })
                .FirstOrDefaultAsync();

            if (posMeta == null)
            {
                throw new EntityNotFoundException("WORK_ORDER_POSITION", docEntry, lineNumber);
            }

            if (posMeta.Closed)
            {
                throw new InvalidOperationException($"Work order position {docEntry}/{lineNumber} is closed and cannot be changed.");
            }

            // Only 0 blocks changes; any other CanModifyWo value allows them.
            if (posMeta.CanModifyWo == 0)
            {
                throw new InvalidOperationException($"Work order position {docEntry}/{lineNumber} is not changeable.");
            }

            bool opClosed = await beasContext.WorkOrderRoutings
                .AsNoTracking()
                .AnyAsync(o => o.DocEntry == docEntry && o.LineNumber == lineNumber && o.PosId == posId && o.Closed);

            if (opClosed)
            {
                throw new InvalidOperationException($"Work order operation {docEntry}/{lineNumber}/{posId} is closed and cannot be changed.");
            }
        }

        /// <summary>
        /// Casting to int? makes MaxAsync return null for an operation with no rows instead of
        /// throwing, so its first row gets 1. With existing ids 1, 2 and 5 the next is 6; gaps are
        /// not reused.
        /// </summary>
        private async Task<int> NextToolPositionIdAsync(int docEntry, int lineNumber, int posId)
        {
            int? max = await beasContext.WorkOrderRoutingTools
                .AsNoTracking()
                .Where(t => t.DocEntry == docEntry && t.LineNumber == lineNumber && t.PosId == posId)
                .MaxAsync(t => (int?)t.ToolPositionId);

            return (max ?? 0) + 1;
        }

        /// <summary>
        /// Tracked query: Active is set to 0 on every other active alternative row flagged 1 in the
        /// operation, and the caller's SaveChangesAsync persists it. For example, with active
        /// alternatives 1 and 3 and keep id 4, rows 1 and 3 become inactive.
        /// </summary>
        private async Task DeactivateOtherAlternativesAsync(int docEntry, int lineNumber, int posId, int keepToolPositionId)
        {
            var others = await beasContext.WorkOrderRoutingTools
                .Where(t =>
                    t.DocEntry == docEntry
                    && t.LineNumber == lineNumber
                    && t.PosId == posId
                    && t.ResourceType == TypeAlternative
                    && t.Alternative == 1
                    && t.Active == 1
                    && t.ToolPositionId != keepToolPositionId)
                .ToListAsync();

            foreach (var other in others)
            {
                other.Active = 0;
            }
        }

        /// <summary>Tool master type (BEAS_WKZ.WKZTYP_ID) of a utility, see ToolDomain.TypeUtility.</summary>
        private const string ToolTypeUtility = "H";

        // ============================================================
        //  LISTS: tools are "W" rows whose tool master is not a utility ("H"), utilities the "H" ones
        // ============================================================
        private IQueryable<WorkOrderRoutingTUPADB> Rows(string resourceType) =>
            beasContext.WorkOrderRoutingTools.AsNoTracking().Where(t => t.ResourceType == resourceType);

        /// <summary>
        /// A shared-type row counts as a tool when it has no linked tool master or one of another
        /// type. With the utility type it is a utility, so each such row lands in exactly one of
        /// the two lists. Results are composable queries, run when enumerated.
        /// </summary>
        public IQueryable<WorkOrderRoutingToolDto> GetTools() =>
            Rows(TypeToolOrUtility).Where(t => t.Tool == null || t.Tool.ToolTypeId != ToolTypeUtility).Select(WorkOrderRoutingDALRORELMapper.ToToolDto);

        public IQueryable<WorkOrderRoutingUtilityDto> GetUtilities() =>
            Rows(TypeToolOrUtility).Where(t => t.Tool != null && t.Tool.ToolTypeId == ToolTypeUtility).Select(WorkOrderRoutingDALRORELMapper.ToUtilityDto);

        /// <summary>
        /// Parallel and alternative lists filter by ResourceType alone.
        /// </summary>
        public IQueryable<WorkOrderRoutingParallelDto> GetParallelResources() => Rows(TypeParallel).Select(WorkOrderRoutingDALRORELMapper.ToParallelDto);

        public IQueryable<WorkOrderRoutingAlternativeDto> GetAlternativeResources() => Rows(TypeAlternative).Select(WorkOrderRoutingDALRORELMapper.ToAlternativeDto);

        /// <summary>
        /// Yields null when no row of this ResourceType has the key. Unlike the lists, this read
        /// and GetUtilityAsync do not check the tool master type, so either one finds any
        /// shared-type row.
        /// </summary>
        public Task<WorkOrderRoutingToolDto?> GetToolAsync(int docEntry, int lineNumber, int posId, int toolPositionId) =>
            Rows(TypeToolOrUtility).Where(t => t.DocEntry == docEntry && t.LineNumber == lineNumber && t.PosId == posId && t.ToolPositionId == toolPositionId).Select(WorkOrderRoutingDALRORELMapper.ToToolDto).FirstOrDefaultAsync();

        public Task<WorkOrderRoutingUtilityDto?> GetUtilityAsync(int docEntry, int lineNumber, int posId, int toolPositionId) =>
            Rows(TypeToolOrUtility).Where(t => t.DocEntry == docEntry && t.LineNumber == lineNumber && t.PosId == posId && t.ToolPositionId == toolPositionId).Select(WorkOrderRoutingDALRORELMapper.ToUtilityDto).FirstOrDefaultAsync();

        public Task<WorkOrderRoutingParallelDto?> GetParallelAsync(int docEntry, int lineNumber, int posId, int toolPositionId) =>
            Rows(TypeParallel).Where(t => t.DocEntry == docEntry && t.LineNumber == lineNumber && t.PosId == posId && t.ToolPositionId == toolPositionId).Select(WorkOrderRoutingDALRORELMapper.ToParallelDto).FirstOrDefaultAsync();

        /// <summary>
        /// Create and update for alternatives return through this read, so the DTO reflects the
        /// saved row.
        /// </summary>
        public Task<WorkOrderRoutingAlternativeDto?> GetAlternativeAsync(int docEntry, int lineNumber, int posId, int toolPositionId) =>
            Rows(TypeAlternative).Where(t => t.DocEntry == docEntry && t.LineNumber == lineNumber && t.PosId == posId && t.ToolPositionId == toolPositionId).Select(WorkOrderRoutingDALRORELMapper.ToAlternativeDto).FirstOrDefaultAsync();
    }
}
