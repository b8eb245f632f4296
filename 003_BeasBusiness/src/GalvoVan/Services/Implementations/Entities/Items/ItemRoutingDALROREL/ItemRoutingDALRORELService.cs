/*
 * Creates, updates and deletes tool, utility, parallel and alternative resource rows on a routing
 * position of an item, all stored in one table and told apart by a resource type code. Each public
 * create or update method fixes the type, goes through PersistCreateAsync or PersistUpdateAsync,
 * and then reads the row back through the matching Get method. Every write checks the item's
 * routing header lock before it touches any rows, and it stamps or creates that header before
 * saving. Changes to sibling rows and to the parent routing position are staged on the shared
 * context and committed by the single SaveChangesAsync at the end of each write path.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Models.Tool;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemRoutingDALROREL;

/// <summary>
/// Persistence for DALROREL resource assignments (tool, utility, parallel, alternative)
/// on a routing position. ToolPositionId is assigned server-side.
/// </summary>
public partial class ItemRoutingDALRORELService : IItemRoutingDALRORELRepository
{
    /// <summary>Resource type codes for DALROREL rows.</summary>
    private const string TypeToolOrUtility = "W";
    private const string TypeParallel = "A";
    private const string TypeAlternative = "R";

    /// <summary>
    /// Shared by all helpers. The helpers only stage tracked changes, and nothing reaches the
    /// database until a public write path calls SaveChangesAsync.
    /// </summary>
    private readonly BeasDbContext beasContext;

    public ItemRoutingDALRORELService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// Copies the positive time values and the time type of a time-determining
    /// tool row onto its parent routing position.
    private async Task ApplyToolDefaultTimesAsync(string itemCode, int positionId, int toolPositionId, ItemRoutingDALRORELMapper.DalrorelFields fields)
    {
        // A routing position keeps only one active time-determining tool row.
        await DeactivateOtherTimeDeterminingToolsAsync(itemCode, positionId, toolPositionId);

        // Loaded with tracking so the assignments below are saved by the caller's
        // SaveChangesAsync. If the parent position is missing, no times are copied, but the other
        // tools have already been deactivated.
        var routing = await beasContext.ItemRoutings
            .FirstOrDefaultAsync(r => r.ItemCode == itemCode && r.PositionId == positionId);
        if (routing is null)
        {
            return;
        }

        // Only positive values overwrite, so null, zero or negative input keeps the position's
        // current value. For example, SetupTime 15 with ProcessTime null sets SetupTime to 15 and
        // leaves ProcessTime unchanged.
        if (fields.SetupTime.GetValueOrDefault() > 0)
        {
            routing.SetupTime = fields.SetupTime;
        }

        if (fields.ProcessTime.GetValueOrDefault() > 0)
        {
            routing.ProcessTime = fields.ProcessTime;
        }

        if (fields.QuantityPer.GetValueOrDefault() > 0)
        {
            // QuantityPer lands in QuantityPerTime and QuantityTimePer in FactorPerProductionUoM;
            // the field names differ between the two tables.
            routing.QuantityPerTime = fields.QuantityPer;
        }

        if (fields.QuantityTimePer.GetValueOrDefault() > 0)
        {
            routing.FactorPerProductionUoM = fields.QuantityTimePer;
        }

        if (fields.Yield.GetValueOrDefault() > 0)
        {
            routing.Yield = fields.Yield;
        }

        if (fields.Count.GetValueOrDefault() > 0)
        {
            routing.Quantity = fields.Count;
        }

        // The time type is copied only when it has non-blank text.
        if (!string.IsNullOrWhiteSpace(fields.TimeTypeId))
        {
            routing.TimeTypeId = fields.TimeTypeId;
        }
    }

    private async Task DeactivateOtherTimeDeterminingToolsAsync(string itemCode, int positionId, int keepToolPositionId)
    {
        // Rows with no resource type count as tool rows too. The Tool navigation must exist and be
        // time-determining, and the kept row is excluded by id. The query reads saved rows, so a
        // row added earlier in the same call is not returned.
        var others = await beasContext.ItemRoutingTools
            .Where(t => t.ItemCode == itemCode
                && t.PositionId == positionId
                && (t.ResourceType == null || t.ResourceType == TypeToolOrUtility)
                && t.Active == 1
                && t.ToolPositionId != keepToolPositionId
                && t.Tool != null
                && t.Tool.DeterminedTime == 1)
            .ToListAsync();

        foreach (var row in others)
        {
            // Rows are deactivated rather than deleted, so they stay on the position.
            row.Active = 0;
        }
    }

    /// <summary>
    /// True when the tool with the given code has DeterminedTime = 1.
    /// </summary>
    private Task<bool> ToolDeterminesTimeAsync(string? toolCode)
    {
        // Null becomes empty and both sides are trimmed before comparing, so a request code " T1 "
        // matches a stored "T1".
        var code = (toolCode ?? string.Empty).Trim();
        return beasContext.Tools
            .AsNoTracking()
            .AnyAsync(t => t.Code.Trim() == code && t.DeterminedTime == 1);
    }

    public async Task<ItemRoutingToolDto> CreateToolAsync(ItemRoutingToolDto dto, string currentUser)
    {
        // Tools and utilities are both stored with type "W". The id returned by the insert is used
        // to read the created row back.
        var newToolPosId = await PersistCreateAsync(dto.ItemCode, dto.PositionId, TypeToolOrUtility, ItemRoutingDALRORELMapper.ToFields(dto), currentUser);
        return await GetToolAsync(dto.ItemCode, dto.PositionId, newToolPosId);
    }

    public async Task<ItemRoutingUtilityDto> CreateUtilityAsync(ItemRoutingUtilityDto dto, string currentUser)
    {
        var newToolPosId = await PersistCreateAsync(dto.ItemCode, dto.PositionId, TypeToolOrUtility, ItemRoutingDALRORELMapper.ToFields(dto), currentUser);
        return await GetUtilityAsync(dto.ItemCode, dto.PositionId, newToolPosId);
    }

    public async Task<ItemRoutingParallelDto> CreateParallelAsync(ItemRoutingParallelDto dto, string currentUser)
    {
        var newToolPosId = await PersistCreateAsync(dto.ItemCode, dto.PositionId, TypeParallel, ItemRoutingDALRORELMapper.ToFields(dto), currentUser);
        return await GetParallelAsync(dto.ItemCode, dto.PositionId, newToolPosId);
    }

    public async Task<ItemRoutingAlternativeDto> CreateAlternativeAsync(ItemRoutingAlternativeDto dto, string currentUser)
    {
        var newToolPosId = await PersistCreateAsync(dto.ItemCode, dto.PositionId, TypeAlternative, ItemRoutingDALRORELMapper.ToFields(dto), currentUser);
        return await GetAlternativeAsync(dto.ItemCode, dto.PositionId, newToolPosId);
    }

    public async Task<ItemRoutingToolDto> UpdateToolAsync(string itemCode, int positionId, int toolPositionId, ItemRoutingToolDto dto, string currentUser)
    {
        // The row is reread after saving, so the result reflects the stored state, including any
        // normalisation done by the mapper.
        await PersistUpdateAsync(itemCode, positionId, toolPositionId, TypeToolOrUtility, ItemRoutingDALRORELMapper.ToFields(dto), currentUser);
        return await GetToolAsync(itemCode, positionId, toolPositionId);
    }

    public async Task<ItemRoutingUtilityDto> UpdateUtilityAsync(string itemCode, int positionId, int toolPositionId, ItemRoutingUtilityDto dto, string currentUser)
    {
        await PersistUpdateAsync(itemCode, positionId, toolPositionId, TypeToolOrUtility, ItemRoutingDALRORELMapper.ToFields(dto), currentUser);
        return await GetUtilityAsync(itemCode, positionId, toolPositionId);
    }

    public async Task<ItemRoutingParallelDto> UpdateParallelAsync(string itemCode, int positionId, int toolPositionId, ItemRoutingParallelDto dto, string currentUser)
    {
        await PersistUpdateAsync(itemCode, positionId, toolPositionId, TypeParallel, ItemRoutingDALRORELMapper.ToFields(dto), currentUser);
        return await GetParallelAsync(itemCode, positionId, toolPositionId);
    }

    public async Task<ItemRoutingAlternativeDto> UpdateAlternativeAsync(string itemCode, int positionId, int toolPositionId, ItemRoutingAlternativeDto dto, string currentUser)
    {
        await PersistUpdateAsync(itemCode, positionId, toolPositionId, TypeAlternative, ItemRoutingDALRORELMapper.ToFields(dto), currentUser);
        return await GetAlternativeAsync(itemCode, positionId, toolPositionId);
    }

    public async Task DeleteAsync(string itemCode, int positionId, int toolPositionId, string currentUser)
    {
        // The lock is checked before the lookup, so a locked item fails with
        // UnauthorizedAccessException even when the row does not exist.
        await EnsureCanModifyAsync(itemCode);
        var entity = await beasContext.ItemRoutingTools
            .FirstOrDefaultAsync(t => t.ItemCode == itemCode
                && t.PositionId == positionId
                && t.ToolPositionId == toolPositionId);

        if (entity is null)
        {
            throw new KeyNotFoundException($"Routing DALROREL {itemCode}/{positionId}/{toolPositionId} not found.");
        }

        beasContext.ItemRoutingTools.Remove(entity);
        // The removal and the header stamp are committed together in one save.
        await UpsertRoutingHeaderAsync(itemCode, currentUser, DateTime.Now);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Inserts a DALROREL row with the next free ToolPositionId and returns that id.
    /// </summary>
    private async Task<int> PersistCreateAsync(string itemCode, int positionId, string resourceType, ItemRoutingDALRORELMapper.DalrorelFields fields, string currentUser)
    {
        // Order matters: argument checks run first, then the lock, then the parent position. No id
        // is derived and nothing is staged unless all of them pass.
        ValidateInputs(itemCode, positionId, fields);
        await EnsureCanModifyAsync(itemCode);
        await EnsureRoutingExistsAsync(itemCode, positionId);

        var newToolPosId = await NextToolPositionIdAsync(itemCode, positionId);
        var now = DateTime.Now;
        var entity = new ItemRoutingTUPADB
        {
            ItemCode = itemCode,
            PositionId = positionId,
            ToolPositionId = newToolPosId,
            ResourceType = resourceType,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        ItemRoutingDALRORELMapper.ApplyFields(entity, fields);

        beasContext.ItemRoutingTools.Add(entity);

        // Only an active row flagged Alternative = 1 displaces other active alternatives; an
        // inactive or unflagged alternative is saved alongside them.
        if (resourceType == TypeAlternative && fields.IsActive && fields.Alternative == 1)
        {
            await DeactivateOtherAlternativesAsync(itemCode, positionId, newToolPosId);
        }

        // IsActive is tested first, so the tool lookup runs only for active tool or utility rows.
        // Parallel and alternative rows never change the position's times.
        if (resourceType == TypeToolOrUtility && fields.IsActive && await ToolDeterminesTimeAsync(fields.ToolCode))
        {
            await ApplyToolDefaultTimesAsync(itemCode, positionId, newToolPosId, fields);
        }

        // The row and the header share the same timestamp.
        await UpsertRoutingHeaderAsync(itemCode, currentUser, now);
        await beasContext.SaveChangesAsync();
        return newToolPosId;
    }

    private async Task PersistUpdateAsync(string itemCode, int positionId, int toolPositionId, string resourceType, ItemRoutingDALRORELMapper.DalrorelFields fields, string currentUser)
    {
        ValidateInputs(itemCode, positionId, fields);
        // Only updates address an existing row by this id. Zero is rejected, but other values go
        // on to the lookup.
        if (toolPositionId == 0)
        {
            throw new ArgumentException("ToolPositionId is required.");
        }

        await EnsureCanModifyAsync(itemCode);
        var entity = await beasContext.ItemRoutingTools
            .FirstOrDefaultAsync(t => t.ItemCode == itemCode
                && t.PositionId == positionId
                && t.ToolPositionId == toolPositionId);

        if (entity is null)
        {
            throw new KeyNotFoundException($"Routing DALROREL {itemCode}/{positionId}/{toolPositionId} not found.");
        }

        var now = DateTime.Now;
        // The type passed by the calling method overwrites the stored one, so updating a row
        // through UpdateParallelAsync turns it into a parallel row whatever it was before.
        entity.ResourceType = resourceType;
        ItemRoutingDALRORELMapper.ApplyFields(entity, fields);
        entity.ModifiedTimestamp = now;
        entity.ModifiedUser = currentUser;

        if (resourceType == TypeAlternative && fields.IsActive && fields.Alternative == 1)
        {
            await DeactivateOtherAlternativesAsync(itemCode, positionId, toolPositionId);
        }

        if (resourceType == TypeToolOrUtility && fields.IsActive && await ToolDeterminesTimeAsync(fields.ToolCode))
        {
            await ApplyToolDefaultTimesAsync(itemCode, positionId, toolPositionId, fields);
        }

        await UpsertRoutingHeaderAsync(itemCode, currentUser, now);
        await beasContext.SaveChangesAsync();
    }

    private static void ValidateInputs(string itemCode, int positionId, ItemRoutingDALRORELMapper.DalrorelFields fields)
    {
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            throw new ArgumentException("ItemCode is required.");
        }

        // Zero is treated as missing; no other value is rejected here.
        if (positionId == 0)
        {
            throw new ArgumentException("PositionId is required.");
        }

        // Every DALROREL row needs a tool code, including parallel and alternative rows.
        if (string.IsNullOrWhiteSpace(fields.ToolCode))
        {
            throw new ArgumentException("ToolCode (Wkz_Id) is required.");
        }
    }

    /// <summary>
    /// A parent routing position must exist before a DALROREL sub-row is attached.
    /// </summary>
    private async Task EnsureRoutingExistsAsync(string itemCode, int positionId)
    {
        var exists = await beasContext.ItemRoutings
            .AsNoTracking()
            .AnyAsync(r => r.ItemCode == itemCode && r.PositionId == positionId);

        if (!exists)
        {
            throw new KeyNotFoundException($"Parent routing position {itemCode}/{positionId} not found.");
        }
    }

    private async Task EnsureCanModifyAsync(string itemCode)
    {
        // Reads CanModify from the first header for the item; a value of 0 blocks every write path
        // for that item.
        var canModify = await beasContext.RoutingHeaders
            .AsNoTracking()
            .Where(h => h.ItemCode == itemCode)
            .Select(h => h.CanModify)
            .FirstOrDefaultAsync();

        if (canModify == 0)
        {
            throw new UnauthorizedAccessException($"Routing for '{itemCode}' is locked (CanModify = 0).");
        }
    }

    /// <summary>
    /// Derives the next ToolPositionId for a (itemCode, positionId) sibling set.
    /// </summary>
    private async Task<int> NextToolPositionIdAsync(string itemCode, int positionId)
    {
        var maxId = await beasContext.ItemRoutingTools
            .AsNoTracking()
            .Where(t => t.ItemCode == itemCode && t.PositionId == positionId)
            .MaxAsync(t => (int?)t.ToolPositionId);

        // With no rows, MaxAsync on the nullable projection yields null and the first id is 1.
        // With ids 1, 2 and 5, the next id is 6, so gaps left by deletes are not reused.
        return (maxId ?? 0) + 1;
    }

    /// <summary>
    /// When a DALROREL row is saved as the active alternative, every other active
    /// alternative on the same routing position is deactivated.
    /// </summary>
    private async Task DeactivateOtherAlternativesAsync(string itemCode, int positionId, int keepToolPositionId)
    {
        // Unlike the time-determining tool query, this one does not match rows with a null
        // resource type.
        var others = await beasContext.ItemRoutingTools
            .Where(t => t.ItemCode == itemCode
                && t.PositionId == positionId
                && t.ResourceType == TypeAlternative
                && t.Alternative == 1
                && t.Active == 1
                && t.ToolPositionId != keepToolPositionId)
            .ToListAsync();

        foreach (var row in others)
        {
            row.Active = 0;
        }
    }

    /// <summary>
    /// Stamps the routing header as modified, creating an unlocked header when none exists.
    /// </summary>
    private async Task UpsertRoutingHeaderAsync(string itemCode, string currentUser, DateTime now)
    {
        // Loaded with tracking so the stamp is saved with the caller's other changes.
        var header = await beasContext.RoutingHeaders
            .FirstOrDefaultAsync(h => h.ItemCode == itemCode);

        if (header is not null)
        {
            header.ModifiedTimestamp = now;
            header.ModifiedUser = currentUser;
            return;
        }

        // The created and modified stamps use the same time and user as the row written in the
        // same call.
        beasContext.RoutingHeaders.Add(new RoutingHeaderDB
        {
            ItemCode = itemCode,
            CanModify = 1,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        });
    }
}
