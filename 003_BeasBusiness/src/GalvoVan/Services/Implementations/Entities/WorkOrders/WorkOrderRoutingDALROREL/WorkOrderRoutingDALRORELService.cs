/*
 * Manages the tool, utility, parallel-resource and alternative-resource lines attached to a work
 * order routing operation, all stored in one table and told apart by a one-letter resource type.
 * Each create or update method passes its key values, type code, active and alternative flags and
 * a mapper callback to a shared persist helper. That helper checks the input, checks that the
 * position and operation can still change, checks the code against tools or resources, applies the
 * fields and saves once. The public method then reads the row back through the Get method for its
 * variant. Every step uses the one injected context, so rows changed along the way, such as
 * deactivated alternatives, are written by the same SaveChangesAsync call.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderRoutingDALROREL
{
    public partial class WorkOrderRoutingDALRORELService : IWorkOrderRoutingDALRORELRepository
    {
        /// <summary>
        /// Tools and utilities are stored with this same code, and EnsureToolExistsAsync checks any
        /// "W" code against Tools rather than Resources.
        /// </summary>
        private const string TypeToolOrUtility = "W";
        private const string TypeParallel = "A";
        /// <summary>
        /// Only rows of this type trigger the deactivation of other active alternative lines on
        /// create and update.
        /// </summary>
        private const string TypeAlternative = "R";

        /// <summary>
        /// Validation reads use AsNoTracking, while rows that get edited or removed are loaded
        /// tracked so that SaveChangesAsync writes the changes.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public WorkOrderRoutingDALRORELService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        // ------------------------------------------------------ Create

        public async Task<WorkOrderRoutingToolDto> CreateToolAsync(WorkOrderRoutingToolDto dto, string currentUser)
        {
            // IsActive and Alternative are passed apart from the mapper so the helper can decide
            // whether to deactivate other alternatives.
            var newToolPosId = await PersistCreateAsync(
                dto.DocEntry, dto.LineNumber, dto.PosId, TypeToolOrUtility, dto.ToolCode,
                dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);
            // The result is read back from the database, so the caller gets the stored row with
            // the position id the service assigned, not the one on the incoming DTO.
            return await GetToolAsync(dto.DocEntry, dto.LineNumber, dto.PosId, newToolPosId);
        }

        public async Task<WorkOrderRoutingUtilityDto> CreateUtilityAsync(WorkOrderRoutingUtilityDto dto, string currentUser)
        {
            var newToolPosId = await PersistCreateAsync(
                dto.DocEntry, dto.LineNumber, dto.PosId, TypeToolOrUtility, dto.ToolCode,
                dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);
            return await GetUtilityAsync(dto.DocEntry, dto.LineNumber, dto.PosId, newToolPosId);
        }

        public async Task<WorkOrderRoutingParallelDto> CreateParallelAsync(WorkOrderRoutingParallelDto dto, string currentUser)
        {
            var newToolPosId = await PersistCreateAsync(
                dto.DocEntry, dto.LineNumber, dto.PosId, TypeParallel, dto.ToolCode,
                dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);
            return await GetParallelAsync(dto.DocEntry, dto.LineNumber, dto.PosId, newToolPosId);
        }

        public async Task<WorkOrderRoutingAlternativeDto> CreateAlternativeAsync(WorkOrderRoutingAlternativeDto dto, string currentUser)
        {
            var newToolPosId = await PersistCreateAsync(
                dto.DocEntry, dto.LineNumber, dto.PosId, TypeAlternative, dto.ToolCode,
                dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);
            return await GetAlternativeAsync(dto.DocEntry, dto.LineNumber, dto.PosId, newToolPosId);
        }

        // ------------------------------------------------------ Update

        public async Task<WorkOrderRoutingToolDto> UpdateToolAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingToolDto dto, string currentUser)
        {
            // The row is found by the method's own parameters; key fields on the DTO are not used
            // for the lookup.
            await PersistUpdateAsync(
                docEntry, lineNumber, posId, toolPositionId, TypeToolOrUtility, dto.ToolCode,
                dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);
            return await GetToolAsync(docEntry, lineNumber, posId, toolPositionId);
        }

        public async Task<WorkOrderRoutingUtilityDto> UpdateUtilityAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingUtilityDto dto, string currentUser)
        {
            await PersistUpdateAsync(
                docEntry, lineNumber, posId, toolPositionId, TypeToolOrUtility, dto.ToolCode,
                dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);
            return await GetUtilityAsync(docEntry, lineNumber, posId, toolPositionId);
        }

        public async Task<WorkOrderRoutingParallelDto> UpdateParallelAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingParallelDto dto, string currentUser)
        {
            await PersistUpdateAsync(
                docEntry, lineNumber, posId, toolPositionId, TypeParallel, dto.ToolCode,
                dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);
            return await GetParallelAsync(docEntry, lineNumber, posId, toolPositionId);
        }

        public async Task<WorkOrderRoutingAlternativeDto> UpdateAlternativeAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingAlternativeDto dto, string currentUser)
        {
            await PersistUpdateAsync(
                docEntry, lineNumber, posId, toolPositionId, TypeAlternative, dto.ToolCode,
                dto.IsActive, dto.Alternative,
                db => WorkOrderRoutingDALRORELMapper.ApplyDtoToDb(dto, db),
                currentUser);
            return await GetAlternativeAsync(docEntry, lineNumber, posId, toolPositionId);
        }

        // ------------------------------------------------------ Delete

        public async Task DeleteAsync(int docEntry, int lineNumber, int posId, int toolPositionId, string currentUser)
        {
            // Loaded with tracking because Remove needs a tracked entity.
            var db = await beasContext.WorkOrderRoutingTools
                .FirstOrDefaultAsync(t =>
                    t.DocEntry == docEntry && t.LineNumber == lineNumber &&
                    t.PosId == posId && t.ToolPositionId == toolPositionId);

            // The existence check runs before the changeability check, so a missing row reports
            // KeyNotFoundException even when the position is closed.
            if (db == null)
                throw new KeyNotFoundException(
                    $"Work order operation DALROREL {docEntry}/{lineNumber}/{posId}/{toolPositionId} not found.");

            // A closed position, a position whose CanModifyWo is 0, or a closed operation blocks
            // the delete, and nothing is removed.
            await EnsureOperationChangeableAsync(docEntry, lineNumber, posId);

            beasContext.WorkOrderRoutingTools.Remove(db);
            await beasContext.SaveChangesAsync();
        }

        // ---------------------------------------------------- Helpers

        /// <summary>
        /// Shared create logic for all four DALROREL variants. Verifies the parent operation, the
        /// tool/resource, and operation changeability; assigns the next ToolPositionId;
        /// applies the per-variant fields; and, for an alternative that is being created as active,
        /// any other active lines of the same alternative on the operation are deactivated.
        /// </summary>
        private async Task<int> PersistCreateAsync(int docEntry, int lineNumber, int posId,
            string resourceType, string? toolCode, bool isActive, int? alternativeFlag,
            Action<WorkOrderRoutingTUPADB> applyFields, string currentUser)
        {
            // Cheap argument checks run first, then database checks in turn; the first failure
            // throws and nothing is added to the context.
            ValidateInputs(docEntry, posId, toolCode);
            await EnsureOperationExistsAsync(docEntry, lineNumber, posId);
            await EnsureOperationChangeableAsync(docEntry, lineNumber, posId);
            await EnsureToolExistsAsync(resourceType, toolCode);

            // The id is one above the current maximum for this operation, e.g. existing ids 1, 2
            // and 5 give 6.
            var newToolPosId = await NextToolPositionIdAsync(docEntry, lineNumber, posId);
            // One timestamp is used for both the created and the modified fields, so a new row
            // shows them equal.
            var now = DateTime.Now;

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
                ModifiedUser = currentUser
            };
            // The mapper runs after the keys, type and audit fields are set.
            applyFields(db);

            // The new row is only staged here; it is written together with any deactivations by
            // the single SaveChangesAsync below.
            beasContext.WorkOrderRoutingTools.Add(db);

            // For example, creating an "R" line with IsActive true and Alternative 1 sets Active
            // to 0 on every other active alternative line of the same operation; a parallel line
            // or an inactive alternative leaves them alone.
            if (resourceType == TypeAlternative && isActive && alternativeFlag == 1)
                await DeactivateOtherAlternativesAsync(docEntry, lineNumber, posId, newToolPosId);

            await beasContext.SaveChangesAsync();
            return newToolPosId;
        }

        /// <summary>
        /// Shared update logic for all four DALROREL variants. Verifies the row and operation
        /// changeability, validates the (potentially new) tool/resource, applies the per-variant
        /// fields, and, for an alternative that is being updated as active, any other active lines
        /// of the same alternative on the operation are deactivated.
        /// </summary>
        private async Task PersistUpdateAsync(int docEntry, int lineNumber, int posId, int toolPositionId,
            string resourceType, string? toolCode, bool isActive, int? alternativeFlag,
            Action<WorkOrderRoutingTUPADB> applyFields, string currentUser)
        {
            ValidateInputs(docEntry, posId, toolCode);
            // Zero stands for a missing id here, as in ValidateInputs.
            if (toolPositionId == 0)
                throw new ArgumentException("ToolPositionId is required.");

            // There is no separate parent-operation check on update; a missing operation shows up
            // as the row lookup below failing, because that lookup includes PosId.
            await EnsureOperationChangeableAsync(docEntry, lineNumber, posId);
            await EnsureToolExistsAsync(resourceType, toolCode);

            var db = await beasContext.WorkOrderRoutingTools.FirstOrDefaultAsync(t =>
                t.DocEntry == docEntry && t.LineNumber == lineNumber &&
                t.PosId == posId && t.ToolPositionId == toolPositionId);

            if (db == null)
                throw new KeyNotFoundException(
                    $"Work order operation DALROREL {docEntry}/{lineNumber}/{posId}/{toolPositionId} not found.");

            // The type is overwritten, so calling the update for another variant changes the
            // stored kind, e.g. UpdateParallelAsync on a "W" row leaves it as "A".
            db.ResourceType = resourceType;
            applyFields(db);
            // Created timestamp and user are left as they were; only the modified audit fields
            // change.
            db.ModifiedTimestamp = DateTime.Now;
            db.ModifiedUser = currentUser;

            // The updated row itself is excluded, otherwise its stored Active value of 1 would
            // match the filter and be cleared.
            if (resourceType == TypeAlternative && isActive && alternativeFlag == 1)
                await DeactivateOtherAlternativesAsync(docEntry, lineNumber, posId, toolPositionId);

            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Only zero counts as missing; negative values pass, and the line number is not checked at
        /// all.
        /// </summary>
        private static void ValidateInputs(int docEntry, int posId, string? toolCode)
        {
            if (docEntry == 0) throw new ArgumentException("DocEntry is required.");
            if (posId == 0) throw new ArgumentException("PosId is required.");
            // Whitespace-only codes are rejected here, so the empty-code early return in
            // EnsureToolExistsAsync is never reached from the two persist helpers.
            if (string.IsNullOrWhiteSpace(toolCode))
                throw new ArgumentException("ToolCode (Wkz_Id) is required.");
        }

        private async Task EnsureOperationExistsAsync(int docEntry, int lineNumber, int posId)
        {
            // The check must match all three key parts; a matching position with another PosId
            // does not count.
            var exists = await beasContext.WorkOrderRoutings.AsNoTracking().AnyAsync(o =>
                o.DocEntry == docEntry && o.LineNumber == lineNumber && o.PosId == posId);

            if (!exists)
                throw new KeyNotFoundException(
                    $"Parent work order operation {docEntry}/{lineNumber}/{posId} not found.");
        }

        /// <summary>
        /// For tools and utilities the code is validated against the tools; for parallel and
        /// alternative resources it is validated against the resources. No validation occurs
        /// when no code is supplied.
        /// </summary>
        private async Task EnsureToolExistsAsync(string resourceType, string? toolCode)
        {
            // The code is trimmed before lookup, so " T1 " is searched as "T1".
            var code = (toolCode ?? string.Empty).Trim();
            if (code.Length == 0) return;

            bool exists;
            // Any type other than "W" is looked up in Resources, which covers both "A" and "R".
            if (resourceType == TypeToolOrUtility)
            {
                exists = await beasContext.Tools.AsNoTracking().AnyAsync(t => t.Code == code);
            }
            else
            {
                exists = await beasContext.Resources.AsNoTracking().AnyAsync(r => r.Code == code);
            }

            if (!exists)
                throw new ArgumentException($"'{code}' does not exist.");
        }

        private async Task EnsureOperationChangeableAsync(int docEntry, int lineNumber, int posId)
        {
            // Only the first matching position is read, and only the two flags needed for the
            // checks.
            var position = await beasContext.WorkOrdersPositions.AsNoTracking()
                .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber)
                .Select(p => new { p.Closed, p.CanModifyWo })
                .FirstOrDefaultAsync();

            // A missing position is reported as not found rather than as not changeable.
            if (position == null)
                throw new KeyNotFoundException($"Work order position {docEntry}/{lineNumber} not found.");
            if (position.Closed)
                throw new InvalidOperationException($"Work order position {docEntry}/{lineNumber} is closed and cannot be changed.");
            // Only exactly 0 blocks changes; any other value lets them through.
            if (position.CanModifyWo == 0)
                throw new InvalidOperationException($"Work order position {docEntry}/{lineNumber} is not changeable.");

            // An operation that does not exist gives false here and passes this check; only an
            // existing, closed operation throws.
            var operation = await beasContext.WorkOrderRoutings.AsNoTracking().AnyAsync(o =>
                o.DocEntry == docEntry && o.LineNumber == lineNumber && o.PosId == posId && o.Closed);

            if (operation)
                throw new InvalidOperationException($"Work order operation {docEntry}/{lineNumber}/{posId} is closed and cannot be changed.");
        }

        /// <summary>Next free ToolPositionId for the operation.</summary>
        private async Task<int> NextToolPositionIdAsync(int docEntry, int lineNumber, int posId)
        {
            // Casting to int? makes MaxAsync return null for an operation with no lines instead of
            // throwing on an empty set.
            var maxId = await beasContext.WorkOrderRoutingTools.AsNoTracking()
                .Where(t => t.DocEntry == docEntry && t.LineNumber == lineNumber && t.PosId == posId)
                .MaxAsync(t => (int?)t.ToolPositionId);

            // With no existing lines the first id is 1.
            return (maxId ?? 0) + 1;
        }

        /// <summary>
        /// Deactivates every other *active* alternative line (<c>ResourceType = 'R'</c> with
        /// <c>Alternative = 1</c>) on the same operation, leaving <paramref name="keepToolPositionId"/>
        /// untouched.
        /// </summary>
        private async Task DeactivateOtherAlternativesAsync(int docEntry, int lineNumber, int posId, int keepToolPositionId)
        {
            // Loaded with tracking so that the Active changes below are picked up by the caller's
            // SaveChangesAsync.
            var others = await beasContext.WorkOrderRoutingTools
                .Where(t => t.DocEntry == docEntry && t.LineNumber == lineNumber && t.PosId == posId &&
                    t.ResourceType == TypeAlternative && t.Alternative == 1 &&
                    t.Active == 1 && t.ToolPositionId != keepToolPositionId)
                .ToListAsync();

            // Nothing is saved here; the changes stay pending until the calling helper saves.
            foreach (var other in others)
                other.Active = 0;
        }
    }
}
