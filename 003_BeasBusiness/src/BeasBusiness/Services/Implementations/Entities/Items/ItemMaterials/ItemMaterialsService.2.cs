/*
 * Maintains the bill-of-materials lines of an item: it creates, updates, deletes and renumbers
 * them. Each writing method first checks the header's CanModify lock. It then changes tracked
 * entities, touches or creates the header through UpsertHeaderAsync, and commits everything with a
 * single SaveChangesAsync. Create and Update re-read the saved line through GetByKeyAsync. New
 * lines get two keys. PositionId is the max plus the step setting. SortId and PositionText come
 * from CalculateSortPositionAsync, which can shift later lines down to make room.
 */
using BeasBusiness.Data;
using BeasBusiness.Models;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Mappings.Entities.Item.ItemMaterial;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemMaterials;

public partial class ItemMaterialsService : IItemMaterialsRepository
{
    /// <summary>
    /// Shared context; entities changed by the helpers stay tracked here until the calling method
    /// saves.
    /// </summary>
    private readonly BeasDbContext beasContext;
    /// <summary>
    /// Supplies the step and default-quantity settings read by CreateAsync and RenumberAsync.
    /// </summary>
    private readonly ISystemSettingsRepository settingsService;

    public ItemMaterialsService(BeasDbContext beasContext, ISystemSettingsRepository settingsService)
    {
        this.beasContext = beasContext;
        this.settingsService = settingsService;
    }

    /// <summary>
    /// Returns null when no line matches both the item code and the position id.
    /// </summary>
    public Task<ItemMaterialDto?> GetByKeyAsync(string itemCode, int positionId) =>
        Get().FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.PositionId == positionId);

    public async Task<ItemMaterialDto> CreateAsync(ItemMaterialDto dto, string currentUser, int? insertAfterPositionId = null)
    {
        // Domain validation runs before any database access, so invalid input never reaches the
        // lock or settings queries.
        ItemMaterialMapper.FromDtoToDomain(dto).Validate();
        var itemCode = dto.ItemCode.Trim();

        // material_code must reference an item in the master directory.
        if (!string.IsNullOrWhiteSpace(dto.MaterialCode) &&
            !await beasContext.Items.AsNoTracking().AnyAsync(i => i.ItemCode == dto.MaterialCode))
        {
            throw new ArgumentException($"Material '{dto.MaterialCode}' is not registered in the item master.");
        }

        // The lock is checked after input validation but before any entity is loaded or changed.
        await EnsureCanModifyAsync(itemCode);

        var settings = await settingsService.GetMapAsync(new[] { "st_stl_schritt", "st_stl_je" });
        // Int is passed 10 and 1 as defaults here, and these feed the position spacing and the
        // quantity used when the DTO gives none.
        var step = settings.Int("st_stl_schritt", 10);
        var defaultQuantity = settings.Int("st_stl_je", 1);

        // PositionId is the identity of the line, while SortId below is only its display rank.
        var positionId = await NextPositionIdAsync(itemCode, step);
        var (sortId, positionText, moveSortFrom) = await CalculateSortPositionAsync(itemCode, insertAfterPositionId, step);

        // Shift down items ranking after insertion point.
        if (moveSortFrom > 0)
        {
            // Example: sorts 1,2,3 and insert after the line with sort 2 gives moveSortFrom 2, so
            // the row at 3 becomes 4 and the new line takes 3.
            var swapped = await beasContext.ItemMaterials
                .Where(x => x.ItemCode == itemCode && x.SortId != null && x.SortId > moveSortFrom)
                .ToListAsync();
            foreach (var it in swapped) it.SortId = (it.SortId ?? 0) + 1;
        }

        var now = DateTime.Now;
        var db = ItemMaterialMapper.FromDtoToDb(dto);
        db.PositionId = positionId;
        db.SortId = sortId;
        // A caller-supplied position text wins; the computed one is only a fallback.
        if (string.IsNullOrEmpty(dto.PositionText)) db.PositionText = positionText;
        db.QuantityPer = dto.QuantityPer ?? defaultQuantity;
        db.CreatedTimestamp = now;
        db.CreatedUser = currentUser;
        db.ModifiedTimestamp = now;
        db.ModifiedUser = currentUser;
        beasContext.ItemMaterials.Add(db);
        // The header change is part of the same unit of work, so the line and the header are saved
        // together.
        await UpsertHeaderAsync(itemCode, currentUser, now);

        await beasContext.SaveChangesAsync();
        // Re-reading the line through GetByKeyAsync returns the persisted state rather than the
        // mapped DTO.
        return (await GetByKeyAsync(itemCode, positionId))!;
    }

    public async Task<ItemMaterialDto> UpdateAsync(string itemCode, int positionId, ItemMaterialDto dto, string currentUser)
    {
        // Zero is rejected up front because it cannot address an existing line.
        if (positionId == 0) throw new ArgumentException("PositionId is required.");
        ItemMaterialMapper.FromDtoToDomain(dto).Validate();

        await EnsureCanModifyAsync(itemCode);

        var db = await beasContext.ItemMaterials.FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.PositionId == positionId);
        if (db is null) throw new KeyNotFoundException($"BOM line {itemCode}/{positionId} not found.");

        // The master-item check runs only when the material actually changes, so unchanged codes
        // skip the query.
        if (!string.IsNullOrWhiteSpace(dto.MaterialCode) && dto.MaterialCode != db.MaterialCode)
        {
            if (!await beasContext.Items.AsNoTracking().AnyAsync(i => i.ItemCode == dto.MaterialCode))
            {
                throw new ArgumentException($"Material '{dto.MaterialCode}' is not registered in the item master.");
            }
            db.MaterialCode = dto.MaterialCode.Trim();
        }

        // Applied after the material branch; db.MaterialCode was already set there from the
        // trimmed value.
        ItemMaterialMapper.ApplyDtoToDb(dto, db);
        var now = DateTime.Now;
        db.ModifiedTimestamp = now;
        db.ModifiedUser = currentUser;
        await UpsertHeaderAsync(itemCode, currentUser, now);

        await beasContext.SaveChangesAsync();
        return (await GetByKeyAsync(itemCode, positionId))!;
    }

    public async Task DeleteAsync(string itemCode, int positionId, string currentUser)
    {
        await EnsureCanModifyAsync(itemCode);

        var db = await beasContext.ItemMaterials.FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.PositionId == positionId);
        if (db is null) throw new KeyNotFoundException($"BOM line {itemCode}/{positionId} not found.");

        // Remaining lines keep their SortId values, so a gap is left until RenumberAsync runs.
        beasContext.ItemMaterials.Remove(db);
        await UpsertHeaderAsync(itemCode, currentUser, DateTime.Now);
        await beasContext.SaveChangesAsync();
    }

    public async Task RenumberAsync(string itemCode, string currentUser)
    {
        await EnsureCanModifyAsync(itemCode);
        var settings = await settingsService.GetMapAsync(new[] { "st_stl_schritt" });
        var step = settings.Int("st_stl_schritt", 10);

        // Ordering by PositionId breaks ties between equal SortId values so the new ranks are
        // deterministic.
        var lines = await beasContext.ItemMaterials
            .Where(x => x.ItemCode == itemCode)
            .OrderBy(x => x.SortId).ThenBy(x => x.PositionId)
            .ToListAsync();
        var now = DateTime.Now;
        var rank = 1;
        foreach (var line in lines)
        {
            line.SortId = rank;
            // PositionId is untouched; only rank and text are rewritten, e.g. with step 10 three
            // lines become 10, 20, 30.
            line.PositionText = (rank * step).ToString();
            line.ModifiedTimestamp = now;
            line.ModifiedUser = currentUser;
            rank++;
        }
        await UpsertHeaderAsync(itemCode, currentUser, now);
        await beasContext.SaveChangesAsync();
    }

    // ---------- helpers ----------

    private async Task EnsureCanModifyAsync(string itemCode)
    {
        // Reads only the flag without tracking, so this check adds nothing to the pending changes.
        var canModify = await beasContext.BillOfMaterialHeaders.AsNoTracking()
            .Where(h => h.ItemCode == itemCode).Select(h => h.CanModify).FirstOrDefaultAsync();
        if (canModify == 0)
        {
            throw new UnauthorizedAccessException($"Bill of materials for '{itemCode}' is locked (CanModify = 0).");
        }
    }

    private async Task<int> NextPositionIdAsync(string itemCode, int step)
    {
        // Casting to int? lets MaxAsync return null on an item with no lines instead of throwing.
        var pos = await beasContext.ItemMaterials.AsNoTracking()
            .Where(x => x.ItemCode == itemCode)
            .MaxAsync(x => (int?)x.PositionId);
        // With step 10, an empty item gets 10, and a max of 30 gives 40.
        return (pos ?? 0) + step;
    }

    private sealed class SortRow
    {
        public int PositionId { get; set; }
        public int? SortId { get; set; }
        public string? PositionText { get; set; }
    }

    private async Task<(int sortId, string positionText, int moveSortFrom)> CalculateSortPositionAsync(
        string itemCode, int? insertAfterPositionId, int step)
    {
        var lines = await beasContext.ItemMaterials.AsNoTracking()
            .Where(x => x.ItemCode == itemCode)
            .Select(x => new SortRow { PositionId = x.PositionId, SortId = x.SortId, PositionText = x.PositionText })
            .ToListAsync();

        // A null SortId counts as 0, so an item whose lines are all unsorted starts appending at
        // 1.
        var maxSort = lines.Count == 0 ? 0 : lines.Max(r => r.SortId ?? 0);
        // Non-numeric position texts count as 0 and do not raise the maximum.
        var maxPosText = lines.Select(r => int.TryParse(r.PositionText, out var n) ? n : 0).DefaultIfEmpty(0).Max();

        if (insertAfterPositionId.HasValue)
        {
            var prev = lines.FirstOrDefault(r => r.PositionId == insertAfterPositionId.Value);
            // An unknown position or a line without SortId falls through to appending at the end.
            if (prev?.SortId is int prevSort)
            {
                var newSort = prevSort + 1;
                var next = lines.Where(r => r.SortId is int s && s > prevSort).OrderBy(r => r.SortId).FirstOrDefault();
                // An unparsable previous text is treated as the current maximum number.
                var prevPosNum = int.TryParse(prev.PositionText, out var prevParsed) ? prevParsed : maxPosText;
                string newText;
                if (next?.SortId is int)
                {
                    var nextPosNum = int.TryParse(next.PositionText, out var nextParsed) ? nextParsed : prevPosNum + step;
                    // Interpolate between the neighbouring positions.
                    var mid = prevPosNum + (nextPosNum - prevPosNum) / 2;
                    // Integer halving: prev 20 and next 30 give 25, but prev 20 and next 21 give
                    // 20, which is not greater, so the text becomes max plus step.
                    newText = mid > prevPosNum ? mid.ToString() : (maxPosText + step).ToString();
                }
                else
                {
                    newText = (maxPosText + step).ToString();
                }
                // The previous rank is returned as moveSortFrom so CreateAsync shifts every later
                // rank by one.
                return (newSort, newText, prevSort);
            }
        }

        // A moveSortFrom of 0 tells CreateAsync to shift nothing.
        return (maxSort + 1, (maxPosText + step).ToString(), 0);
    }

    private async Task UpsertHeaderAsync(string itemCode, string currentUser, DateTime now)
    {
        // Tracked query, so edits to an existing header are committed by the caller's
        // SaveChangesAsync.
        var header = await beasContext.BillOfMaterialHeaders.FirstOrDefaultAsync(h => h.ItemCode == itemCode);
        if (header is not null)
        {
            header.ModifiedTimestamp = now;
            header.ModifiedUser = currentUser;
        }
        else
        {
            // A new header starts with CanModify 1, so the lock check lets the item be edited
            // afterwards.
            beasContext.BillOfMaterialHeaders.Add(new BillOfMaterialHeaderDB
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
}
