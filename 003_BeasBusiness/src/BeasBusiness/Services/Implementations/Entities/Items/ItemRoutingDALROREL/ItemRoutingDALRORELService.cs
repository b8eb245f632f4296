/*
 * Keeps the resource rows attached to one position of an item's routing: tools and utilities
 * (resource type "W"), parallel resources ("A") and alternative resources ("R"). All of them live
 * in the single ItemRoutingTools set, keyed by item code, position and tool position. Each create
 * or update maps its DTO to one shared field set, runs PersistCreateAsync or PersistUpdateAsync,
 * then reads the row back through the matching Get method. Writes first check the routing header
 * lock, may deactivate competing rows, may copy a time-determining tool's values into the routing
 * line, and touch the header audit. One SaveChangesAsync then commits all of it together.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Models.Tool;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemRoutingDALROREL
{
    public partial class ItemRoutingDALRORELService : IItemRoutingDALRORELRepository
    {
        // ---------------- ResourceType constants -------------------

        private const string TypeToolOrUtility = "W"; // herramienta / utilidad
        /// <summary>
        /// Parallel and alternative rows each have their own code, while tools and utilities share
        /// "W". Those two are told apart only by the tool master's type in the list queries below.
        /// </summary>
        private const string TypeParallel      = "A"; // recurso paralelo
        private const string TypeAlternative   = "R"; // recurso alternativo

        /// <summary>
        /// Entities loaded through this context in the private helpers stay tracked. Their changes
        /// are only written by the SaveChangesAsync at the end of each public write.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public ItemRoutingDALRORELService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        // ============================================================
        //  CREATE
        // ============================================================
        /// <summary>Alta de una herramienta (ResourceType = "W").</summary>
        public async Task<ItemRoutingToolDto> CreateToolAsync(ItemRoutingToolDto dto, string currentUser)
        {
            // The returned value is the newly allocated ToolPositionId. dto.PositionId only
            // identifies the routing line, so the read-back needs this third key part to find the
            // new row.
            int newToolPosId = await PersistCreateAsync(
                dto.ItemCode,
                dto.PositionId,
                TypeToolOrUtility,
                ItemRoutingDALRORELMapper.ToFields(dto),
                currentUser);

            // The read-back uses an untracked query, so the DTO shows what was saved, including
            // any values set by the mapper or the default-time logic.
            return await GetToolAsync(dto.ItemCode, dto.PositionId, newToolPosId);
        }

        /// <summary>
        /// Alta de una utilidad (ResourceType = "W").
        /// </summary>
        public async Task<ItemRoutingUtilityDto> CreateUtilityAsync(ItemRoutingUtilityDto dto, string currentUser)
        {
            // Utilities are stored with the same "W" type as tools. Whether a row counts as a
            // utility depends on its tool master's type, not on anything written here.
            int newToolPosId = await PersistCreateAsync(
                dto.ItemCode,
                dto.PositionId,
                TypeToolOrUtility,
                ItemRoutingDALRORELMapper.ToFields(dto),
                currentUser);

            return await GetUtilityAsync(dto.ItemCode, dto.PositionId, newToolPosId);
        }

        /// <summary>Alta de un recurso paralelo (ResourceType = "A").</summary>
        public async Task<ItemRoutingParallelDto> CreateParallelAsync(ItemRoutingParallelDto dto, string currentUser)
        {
            // Parallel rows get no extra side effects in PersistCreateAsync: no alternative
            // exclusivity and no default times.
            int newToolPosId = await PersistCreateAsync(
                dto.ItemCode,
                dto.PositionId,
                TypeParallel,
                ItemRoutingDALRORELMapper.ToFields(dto),
                currentUser);

            return await GetParallelAsync(dto.ItemCode, dto.PositionId, newToolPosId);
        }

        /// <summary>Alta de un recurso alternativo (ResourceType = "R").</summary>
        public async Task<ItemRoutingAlternativeDto> CreateAlternativeAsync(ItemRoutingAlternativeDto dto, string currentUser)
        {
            // When this alternative is created active with Alternative equal to 1, every other
            // active alternative of the same position is switched off in the same save.
            int newToolPosId = await PersistCreateAsync(
                dto.ItemCode,
                dto.PositionId,
                TypeAlternative,
                ItemRoutingDALRORELMapper.ToFields(dto),
                currentUser);

            return await GetAlternativeAsync(dto.ItemCode, dto.PositionId, newToolPosId);
        }

        // ============================================================
        //  UPDATE
        // ============================================================
        public async Task<ItemRoutingToolDto> UpdateToolAsync(
            string itemCode, int positionId, int toolPositionId, ItemRoutingToolDto dto, string currentUser)
        {
            // The key comes from the parameters, not from the DTO. The DTO supplies only the
            // mapped fields.
            await PersistUpdateAsync(itemCode, positionId, toolPositionId, TypeToolOrUtility,
                ItemRoutingDALRORELMapper.ToFields(dto), currentUser);

            return await GetToolAsync(itemCode, positionId, toolPositionId);
        }

        public async Task<ItemRoutingUtilityDto> UpdateUtilityAsync(
            string itemCode, int positionId, int toolPositionId, ItemRoutingUtilityDto dto, string currentUser)
        {
            // PersistUpdateAsync overwrites ResourceType, so calling an update of one kind on a
            // row of another kind changes that row's type.
            await PersistUpdateAsync(itemCode, positionId, toolPositionId, TypeToolOrUtility,
                ItemRoutingDALRORELMapper.ToFields(dto), currentUser);

            return await GetUtilityAsync(itemCode, positionId, toolPositionId);
        }

        public async Task<ItemRoutingParallelDto> UpdateParallelAsync(
            string itemCode, int positionId, int toolPositionId, ItemRoutingParallelDto dto, string currentUser)
        {
            await PersistUpdateAsync(itemCode, positionId, toolPositionId, TypeParallel,
                ItemRoutingDALRORELMapper.ToFields(dto), currentUser);

            return await GetParallelAsync(itemCode, positionId, toolPositionId);
        }

        public async Task<ItemRoutingAlternativeDto> UpdateAlternativeAsync(
            string itemCode, int positionId, int toolPositionId, ItemRoutingAlternativeDto dto, string currentUser)
        {
            await PersistUpdateAsync(itemCode, positionId, toolPositionId, TypeAlternative,
                ItemRoutingDALRORELMapper.ToFields(dto), currentUser);

            return await GetAlternativeAsync(itemCode, positionId, toolPositionId);
        }

        // ============================================================
        //  DELETE
        // ============================================================
        public async Task DeleteAsync(string itemCode, int positionId, int toolPositionId, string currentUser)
        {
            // The lock is checked before the lookup. A locked routing throws
            // UnauthorizedAccessException even when the row does not exist.
            await EnsureCanModifyAsync(itemCode);

            // The row is loaded tracked so Remove can mark it for deletion.
            ItemRoutingTUPADB entity = await beasContext.ItemRoutingTools.FirstOrDefaultAsync(t =>
                t.ItemCode == itemCode && t.PositionId == positionId && t.ToolPositionId == toolPositionId);

            if (entity == null)
            {
                throw new EntityNotFoundException(
                    "ITEM_ROUTING_RESOURCE", itemCode, positionId, toolPositionId);
            }

            // Remove only marks the row; nothing reaches the database until SaveChangesAsync
            // below. ToolPositionIds are not renumbered. With ids 1, 2, 3, deleting 2 leaves a
            // gap, while deleting 3 lets the next create reuse 3, because new ids are max + 1.
            beasContext.ItemRoutingTools.Remove(entity);

            // The header audit is updated before saving, so the removal and the audit change are
            // committed by one SaveChangesAsync.
            await UpsertRoutingHeaderAsync(itemCode, currentUser, DateTime.Now);
            await beasContext.SaveChangesAsync();
        }

        // ============================================================
        //  PERSISTENCIA COMÚN (DALROREL)
        // ============================================================

        private async Task<int> PersistCreateAsync(
            string itemCode, int positionId, string resourceType,
            ItemRoutingDALRORELMapper.DalrorelFields fields, string currentUser)
        {
            // Checks run cheapest first: input checks without database access, then the routing
            // lock, then the existence of the routing line the resource hangs from.
            ValidateInputs(itemCode, positionId, fields);
            await EnsureCanModifyAsync(itemCode);
            await EnsureRoutingExistsAsync(itemCode, positionId);

            // The new id is read from the database before the row is added. The context's pending
            // additions do not affect it.
            int newToolPosId = await NextToolPositionIdAsync(itemCode, positionId);

            // One timestamp is shared by the row's created and modified fields and by the header
            // audit, so all three match.
            DateTime now = DateTime.Now;
            var entity = new ItemRoutingTUPADB
            {
                ItemCode         = itemCode,
                PositionId       = positionId,
                ToolPositionId   = newToolPosId,
                ResourceType     = resourceType,
                CreatedTimestamp = now,
                CreatedUser      = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser      = currentUser
            };

            // Key, type and audit fields are set in the initializer; the mapper then copies the
            // DTO-derived fields onto the same entity.
            ItemRoutingDALRORELMapper.ApplyFields(entity, fields);
            beasContext.ItemRoutingTools.Add(entity);

            // Exclusivity applies only to an active alternative flagged Alternative == 1. Inactive
            // ones, or those with another flag value, leave the others untouched.
            if (resourceType == TypeAlternative && fields.IsActive && fields.Alternative == 1)
            {
                await DeactivateOtherAlternativesAsync(itemCode, positionId, newToolPosId);
            }

            // Because of && short-circuiting, the tool master is queried only for active "W" rows.
            if (resourceType == TypeToolOrUtility && fields.IsActive
                && await ToolDeterminesTimeAsync(fields.ToolCode))
            {
                // The new id is passed as the row to keep, so the deactivation pass never switches
                // off the row being created.
                await ApplyToolDefaultTimesAsync(itemCode, positionId, newToolPosId, fields);
            }

            await UpsertRoutingHeaderAsync(itemCode, currentUser, now);
            await beasContext.SaveChangesAsync();

            return newToolPosId;
        }

        private async Task PersistUpdateAsync(
            string itemCode, int positionId, int toolPositionId, string resourceType,
            ItemRoutingDALRORELMapper.DalrorelFields fields, string currentUser)
        {
            // The same input rules as on create apply. The ToolCode check means an update cannot
            // clear the tool code.
            ValidateInputs(itemCode, positionId, fields);

            // Zero is treated as missing, because NextToolPositionIdAsync never hands out an id
            // below 1.
            if (toolPositionId == 0)
            {
                throw FieldValidationException.Required("ToolPositionId");
            }

            await EnsureCanModifyAsync(itemCode);

            ItemRoutingTUPADB entity = await beasContext.ItemRoutingTools.FirstOrDefaultAsync(t =>
                t.ItemCode == itemCode && t.PositionId == positionId && t.ToolPositionId == toolPositionId);

            if (entity == null)
            {
                throw new EntityNotFoundException(
                    "ITEM_ROUTING_RESOURCE", itemCode, positionId, toolPositionId);
            }

            DateTime now = DateTime.Now;

            // The resource type is always overwritten with the type of the update method called.
            entity.ResourceType      = resourceType;
            ItemRoutingDALRORELMapper.ApplyFields(entity, fields);
            // Audit fields are set after ApplyFields, so these values are what gets saved even if
            // the mapped fields touch the same properties.
            entity.ModifiedTimestamp = now;
            entity.ModifiedUser      = currentUser;

            if (resourceType == TypeAlternative && fields.IsActive && fields.Alternative == 1)
            {
                await DeactivateOtherAlternativesAsync(itemCode, positionId, toolPositionId);
            }

            if (resourceType == TypeToolOrUtility && fields.IsActive
                && await ToolDeterminesTimeAsync(fields.ToolCode))
            {
                await ApplyToolDefaultTimesAsync(itemCode, positionId, toolPositionId, fields);
            }

            await UpsertRoutingHeaderAsync(itemCode, currentUser, now);
            await beasContext.SaveChangesAsync();
        }

        // ============================================================
        //  VALIDACIONES
        // ============================================================

        private static void ValidateInputs(string itemCode, int positionId, ItemRoutingDALRORELMapper.DalrorelFields fields)
        {
            // Empty or whitespace-only item codes are rejected. No trimming is done on valid ones.
            if (string.IsNullOrWhiteSpace(itemCode))
            {
                throw FieldValidationException.Required("ItemCode");
            }

            // Only zero is rejected here; negative position ids pass this check.
            if (positionId == 0)
            {
                throw FieldValidationException.Required("PositionId");
            }

            // A tool code is required for every resource type, not only for tools.
            if (string.IsNullOrWhiteSpace(fields.ToolCode))
            {
                throw FieldValidationException.Required("ToolCode");
            }
        }

        /// <summary>Comprueba que existe la línea de ruta del artículo.</summary>
        private async Task EnsureRoutingExistsAsync(string itemCode, int positionId)
        {
            // This is untracked because only existence matters; the routing line itself is
            // reloaded tracked in ApplyToolDefaultTimesAsync when needed.
            bool exists = await beasContext.ItemRoutings.AsNoTracking()
                .AnyAsync(r => r.ItemCode == itemCode && r.PositionId == positionId);

            if (!exists)
            {
                throw new EntityNotFoundException("ITEM_ROUTING_LINE", itemCode, positionId);
            }
        }

        /// <summary>Lanza si la cabecera de la ruta está bloqueada (CanModify = 0).</summary>
        private async Task EnsureCanModifyAsync(string itemCode)
        {
            // With no header row, FirstOrDefaultAsync yields null. A null or missing CanModify
            // therefore counts as editable, and only an explicit 0 locks the routing.
            int? canModify = await beasContext.RoutingHeaders.AsNoTracking()
                .Where(h => h.ItemCode == itemCode)
                .Select(h => h.CanModify)
                .FirstOrDefaultAsync();

            if (canModify == 0)
            {
                throw new UnauthorizedAccessException($"Routing for '{itemCode}' is locked (CanModify = 0).");
            }
        }

        /// <summary>Siguiente ToolPositionId libre de la posición (máximo + 1).</summary>
        private async Task<int> NextToolPositionIdAsync(string itemCode, int positionId)
        {
            // The cast to int? makes MaxAsync return null on an empty position instead of
            // throwing. For example, no rows gives 1, and ids 1 and 4 give 5.
            int? maxToolPosId = await beasContext.ItemRoutingTools.AsNoTracking()
                .Where(t => t.ItemCode == itemCode && t.PositionId == positionId)
                .MaxAsync(t => (int?)t.ToolPositionId);

            return (maxToolPosId ?? 0) + 1;
        }

        /// <summary>Desactiva los demás recursos alternativos activos de la posición.</summary>
        private async Task DeactivateOtherAlternativesAsync(
            string itemCode, int positionId, int keepToolPositionId)
        {
            // The query is tracked so the Active changes below persist with the caller's
            // SaveChangesAsync. It reads the database, so the row just added in memory is not
            // returned; it is also excluded by id.
            List<ItemRoutingTUPADB> others = await beasContext.ItemRoutingTools
                .Where(t =>
                    t.ItemCode == itemCode &&
                    t.PositionId == positionId &&
                    t.ResourceType == TypeAlternative &&
                    t.Alternative == 1 &&
                    t.Active == (int)YesNoTrue.Yes &&
                    t.ToolPositionId != keepToolPositionId)
                .ToListAsync();

            foreach (ItemRoutingTUPADB other in others)
            {
                other.Active = (int)YesNoTrue.No;
            }
        }

        // ============================================================
        //  TOOL DETERMINES TIME
        // ============================================================

        /// <summary>Indica si el código de equipo marca el tiempo (<c>Determined_Time</c>). Equipo inexistente: false.</summary>
        private Task<bool> ToolDeterminesTimeAsync(string toolCode)
        {
            // A null code becomes empty and surrounding spaces are removed. The master code is
            // trimmed too, so "T1 " matches a master stored as " T1".
            string code = (toolCode ?? string.Empty).Trim();
            // The result is true if any master with that trimmed code has DeterminedTime Yes. A
            // code with no master gives false.
            return beasContext.Tools.AsNoTracking()
                .AnyAsync(t => t.Code.Trim() == code && t.DeterminedTime == (int)YesNoTrue.Yes);
        }

        /// <summary>
        /// El equipo que determina el tiempo define los defaults del artículo.
        /// Desactiva los demás equipos activos que determinan el tiempo y
        /// escribe sus valores en la línea de ruta cuando vienen informados.
        /// </summary>
        private async Task ApplyToolDefaultTimesAsync(
            string itemCode, int positionId, int toolPositionId,
            ItemRoutingDALRORELMapper.DalrorelFields fields)
        {
            // Other time-determining tools are switched off first, so after saving only this tool
            // drives the routing line's times.
            await DeactivateOtherTimeDeterminingToolsAsync(itemCode, positionId, toolPositionId);

            // The routing line is loaded tracked, so the assignments below are saved by the
            // caller's SaveChangesAsync.
            ItemRoutingDB header = await beasContext.ItemRoutings.FirstOrDefaultAsync(r =>
                r.ItemCode == itemCode && r.PositionId == positionId);

            // A missing routing line ends the method quietly. On create, EnsureRoutingExistsAsync
            // has already confirmed the line exists.
            if (header == null)
            {
                return;
            }

            // Only positive values overwrite; zero or negative leaves the line's current value.
            // For example, SetupTime 0 with ProcessTime 12 changes only ProcessTime.
            if (fields.SetupTime > 0)          header.SetupTime       = fields.SetupTime;
            if (fields.ProcessTime > 0)        header.ProcessTime     = fields.ProcessTime;
            if (fields.QuantityPer > 0)        header.QuantityPerTime = fields.QuantityPer;
            if (fields.QuantityTimePer > 0)    header.FactorPerProductionUoM = fields.QuantityTimePer;
            if (fields.Yield > 0)              header.Yield           = fields.Yield;
            if (fields.Count > 0)              header.Quantity        = fields.Count;
            // The time type is copied only when it has non-whitespace text.
            if (!string.IsNullOrWhiteSpace(fields.TimeTypeId))
                header.TimeTypeId = fields.TimeTypeId;
        }

        /// <summary>Desactiva los demás equipos que determinan el tiempo de la posición.</summary>
        private async Task DeactivateOtherTimeDeterminingToolsAsync(
            string itemCode, int positionId, int keepToolPositionId)
        {
            // Rows with a null ResourceType count as tools here. Only rows whose linked tool
            // master has DeterminedTime Yes are affected; rows without a master are skipped.
            List<ItemRoutingTUPADB> others = await beasContext.ItemRoutingTools
                .Where(t =>
                    t.ItemCode == itemCode &&
                    t.PositionId == positionId &&
                    (t.ResourceType == null || t.ResourceType == TypeToolOrUtility) &&
                    t.Active == (int)YesNoTrue.Yes &&
                    t.ToolPositionId != keepToolPositionId &&
                    t.Tool != null &&
                    t.Tool.DeterminedTime == (int)YesNoTrue.Yes)
                .ToListAsync();

            // Rows are deactivated rather than removed, so they stay in the position's lists.
            foreach (ItemRoutingTUPADB other in others)
            {
                other.Active = (int)YesNoTrue.No;
            }
        }

        // ============================================================
        //  CABECERA DE RUTA
        // ============================================================

        /// <summary>Actualiza la auditoría de la cabecera de ruta o la crea si no existe.</summary>
        private async Task UpsertRoutingHeaderAsync(string itemCode, string currentUser, DateTime now)
        {
            // The header is loaded tracked. Its audit change, or the new header, is saved by the
            // caller's SaveChangesAsync.
            RoutingHeaderDB header = await beasContext.RoutingHeaders.FirstOrDefaultAsync(h =>
                h.ItemCode == itemCode);

            if (header != null)
            {
                header.ModifiedTimestamp = now;
                header.ModifiedUser      = currentUser;
                return;
            }

            // A header created here starts with CanModify = 1, so later writes pass
            // EnsureCanModifyAsync.
            beasContext.RoutingHeaders.Add(new RoutingHeaderDB
            {
                ItemCode          = itemCode,
                CanModify         = 1,
                CreatedTimestamp  = now,
                CreatedUser       = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser      = currentUser
            });
        }

        /// <summary>Tool master type (BEAS_WKZ.WKZTYP_ID) of a utility, see ToolDomain.TypeUtility.</summary>
        private const string ToolTypeUtility = "H";

        // ============================================================
        //  LISTS: tools are "W" rows whose tool master is not a utility ("H"), utilities the "H" ones
        // ============================================================
        private IQueryable<global::BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL.ItemRoutingTUPADB> Rows(string resourceType) =>
            beasContext.ItemRoutingTools.AsNoTracking().Where(t => t.ResourceType == resourceType);

        /// <summary>
        /// "W" rows without a tool master are listed as tools; only rows whose master type is "H"
        /// go to the utility list.
        /// </summary>
        public IQueryable<ItemRoutingToolDto> GetTools() =>
            Rows(TypeToolOrUtility).Where(t => t.Tool == null || t.Tool.ToolTypeId != ToolTypeUtility).Select(ItemRoutingDALRORELMapper.ToToolDto);

        /// <summary>
        /// A row needs a linked tool master to appear here. A row whose master has another type
        /// appears only in GetTools.
        /// </summary>
        public IQueryable<ItemRoutingUtilityDto> GetUtilities() =>
            Rows(TypeToolOrUtility).Where(t => t.Tool != null && t.Tool.ToolTypeId == ToolTypeUtility).Select(ItemRoutingDALRORELMapper.ToUtilityDto);

        /// <summary>
        /// Parallel and alternative lists filter by resource type alone and return every item's
        /// rows. The caller narrows them through the returned IQueryable.
        /// </summary>
        public IQueryable<ItemRoutingParallelDto> GetParallelResources() => Rows(TypeParallel).Select(ItemRoutingDALRORELMapper.ToParallelDto);

        public IQueryable<ItemRoutingAlternativeDto> GetAlternativeResources() => Rows(TypeAlternative).Select(ItemRoutingDALRORELMapper.ToAlternativeDto);

        /// <summary>
        /// Single-row reads filter by key and resource type but not by tool master type, so
        /// GetToolAsync and GetUtilityAsync both find any "W" row at that key. Both return null
        /// when the key is absent or the row has another resource type.
        /// </summary>
        public Task<ItemRoutingToolDto?> GetToolAsync(string itemCode, int positionId, int toolPositionId) =>
            Rows(TypeToolOrUtility).Where(t => t.ItemCode == itemCode && t.PositionId == positionId && t.ToolPositionId == toolPositionId).Select(ItemRoutingDALRORELMapper.ToToolDto).FirstOrDefaultAsync();

        public Task<ItemRoutingUtilityDto?> GetUtilityAsync(string itemCode, int positionId, int toolPositionId) =>
            Rows(TypeToolOrUtility).Where(t => t.ItemCode == itemCode && t.PositionId == positionId && t.ToolPositionId == toolPositionId).Select(ItemRoutingDALRORELMapper.ToUtilityDto).FirstOrDefaultAsync();

        public Task<ItemRoutingParallelDto?> GetParallelAsync(string itemCode, int positionId, int toolPositionId) =>
            Rows(TypeParallel).Where(t => t.ItemCode == itemCode && t.PositionId == positionId && t.ToolPositionId == toolPositionId).Select(ItemRoutingDALRORELMapper.ToParallelDto).FirstOrDefaultAsync();

        /// <summary>
        /// The lookup is untracked, so a result returned after a write reflects the saved state.
        /// </summary>
        public Task<ItemRoutingAlternativeDto?> GetAlternativeAsync(string itemCode, int positionId, int toolPositionId) =>
            Rows(TypeAlternative).Where(t => t.ItemCode == itemCode && t.PositionId == positionId && t.ToolPositionId == toolPositionId).Select(ItemRoutingDALRORELMapper.ToAlternativeDto).FirstOrDefaultAsync();
    }
}
