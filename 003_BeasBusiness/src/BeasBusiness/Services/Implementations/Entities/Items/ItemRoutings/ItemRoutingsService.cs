/*
 * Manages the routing lines of an item, which are keyed by item code and position id, on one EF
 * Core context. Each change first calls EnsureCanModifyAsync, which refuses a routing whose header
 * has CanModify set to 0. It then edits tracked rows, touches or creates the routing header
 * through UpsertHeaderAsync, and saves everything in a single SaveChangesAsync. Creation reads its
 * numbering step and defaults from system settings and derives a new position id, sort id and
 * position text from the item's existing lines. Each create and update ends by reading the saved
 * line back as a DTO.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemRoutings;

public class ItemRoutingsService(
    BeasDbContext beasContext,
    ISystemSettingsRepository settingsService)
    : IItemRoutingsRepository
{
    public async Task<ItemRoutingDto?> GetByKeyAsync(string itemCode, int positionId)
    {
        // The read is untracked, so the returned DTO is detached from the context used by the
        // write methods.
        var entity = await beasContext.ItemRoutings
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.PositionId == positionId);
        return entity is null ? null : ItemRoutingMapper.FromDbToDto(entity);
    }

    public async Task<ItemRoutingDto> CreateAsync(
        ItemRoutingDto dto,
        string currentUser,
        int? insertAfterPositionId = null)
    {
        // The DTO is checked through its domain form before any database access, so invalid input
        // fails without touching locks or rows.
        var domain = ItemRoutingMapper.FromDtoToDomain(dto);
        domain.Validate();

        // Only the trimmed code is used for lookups and the header, and the DTO itself is mapped
        // unchanged further down.
        var itemCode = dto.ItemCode.Trim();
        await EnsureCanModifyAsync(itemCode);

        var settings = await settingsService.GetMapAsync(
            new[] { "st_apl_schritt", "st_apl_je", "st_apl_zeit", "agtypdefault" });
        var step = settings.Int("st_apl_schritt", 10);
        var defaultJeUoM = settings.Int("st_apl_je", 1);
        var defaultTimeUoM = settings.Int("st_apl_zeit", 1);
        var defaultOperationType = settings.String("agtypdefault") ?? string.Empty;

        // The new position id is the item's highest position id plus the step, for example 40 + 10
        // = 50. It never reuses a gap left by deleted lines.
        var nextPosition = await NextPositionIdAsync(itemCode, step);
        var (newSort, newText, moveSortFrom) =
            await CalculateSortPositionAsync(itemCode, insertAfterPositionId, step);

        // A nonzero moveSortFrom is the sort id of the line being inserted after. With
        // moveSortFrom 3, lines sorted 4 and 5 move to 5 and 6, and the new line takes 4.
        if (moveSortFrom > 0)
        {
            var toShift = await beasContext.ItemRoutings
                .Where(x => x.ItemCode == itemCode
                         && x.SortId != null
                         && x.SortId > moveSortFrom)
                .ToListAsync();
            // These rows are tracked, so the shifted sort ids are written by the same
            // SaveChangesAsync that inserts the new line.
            foreach (var s in toShift)
                s.SortId = (s.SortId ?? 0) + 1;
        }

        var now = DateTime.Now;
        var db = ItemRoutingMapper.FromDtoToDb(dto);
        db.PositionId = nextPosition;
        db.SortId = newSort;
        // The computed position text applies only when the caller left it empty. A caller-supplied
        // text is kept even if it duplicates another line's text.
        if (string.IsNullOrEmpty(dto.PositionText))
            db.PositionText = newText;
        if (string.IsNullOrEmpty(dto.OperationType))
            db.OperationType = defaultOperationType;
        // Explicit DTO values win; the settings defaults fill only nulls.
        db.FactorPerProductionUoM = dto.FactorPerProductionUoM ?? defaultTimeUoM;
        db.QuantityPerTime = dto.QuantityPerTime ?? defaultJeUoM;
        db.CreatedTimestamp = now;
        db.CreatedUser = currentUser;
        db.ModifiedTimestamp = now;
        db.ModifiedUser = currentUser;

        beasContext.ItemRoutings.Add(db);
        // The header must be tracked before saving, so that a missing header is created unlocked
        // in the same save.
        await UpsertHeaderAsync(itemCode, currentUser, now);
        await beasContext.SaveChangesAsync();

        // The line was just saved under nextPosition, so the re-read is expected to find it and
        // the null-forgiving operator relies on that.
        return (await GetByKeyAsync(itemCode, nextPosition))!;
    }

    public async Task<ItemRoutingDto> UpdateAsync(
        string itemCode,
        int positionId,
        ItemRoutingDto dto,
        string currentUser)
    {
        // A position id of 0 is refused outright instead of being looked up.
        if (positionId == 0)
            throw new ArgumentException("PositionId is required.");

        var domain = ItemRoutingMapper.FromDtoToDomain(dto);
        domain.Validate();
        await EnsureCanModifyAsync(itemCode);

        var existing = await beasContext.ItemRoutings
            .FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.PositionId == positionId);
        if (existing is null)
            throw new KeyNotFoundException($"Routing line {itemCode}/{positionId} not found.");

        // The position id and sort id are not recalculated here, so an update never reorders
        // lines.
        ItemRoutingMapper.ApplyDtoToDb(dto, existing);

        var now = DateTime.Now;
        existing.ModifiedTimestamp = now;
        existing.ModifiedUser = currentUser;
        await UpsertHeaderAsync(itemCode, currentUser, now);
        await beasContext.SaveChangesAsync();

        return (await GetByKeyAsync(itemCode, positionId))!;
    }

    public async Task DeleteAsync(string itemCode, int positionId, string currentUser)
    {
        await EnsureCanModifyAsync(itemCode);
        var entity = await beasContext.ItemRoutings
            .FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.PositionId == positionId);
        if (entity is null)
            throw new KeyNotFoundException($"Routing line {itemCode}/{positionId} not found.");

        // ExecuteDeleteAsync runs its delete against the database at once, separately from the
        // SaveChangesAsync below that removes the routing line.
        await beasContext.ItemRoutingTools
            .Where(t => t.ItemCode == itemCode && t.PositionId == positionId)
            .ExecuteDeleteAsync();

        beasContext.ItemRoutings.Remove(entity);
        await UpsertHeaderAsync(itemCode, currentUser, DateTime.Now);
        await beasContext.SaveChangesAsync();
    }

    public async Task RenumberAsync(string itemCode, string currentUser)
    {
        await EnsureCanModifyAsync(itemCode);

        var settings = await settingsService.GetMapAsync(new[] { "st_apl_schritt" });
        var step = settings.Int("st_apl_schritt", 10);

        // Lines are renumbered in their current sort order, and position id breaks ties between
        // equal sort ids.
        var rows = await beasContext.ItemRoutings
            .Where(x => x.ItemCode == itemCode)
            .OrderBy(x => x.SortId).ThenBy(x => x.PositionId)
            .ToListAsync();

        var now = DateTime.Now;
        var i = 1;
        foreach (var r in rows)
        {
            // Sort ids become 1, 2, 3 and so on, and position texts become step multiples. With
            // step 10, three lines get 10, 20 and 30. Position ids stay unchanged.
            r.SortId = i;
            r.PositionText = (i * step).ToString();
            r.ModifiedTimestamp = now;
            r.ModifiedUser = currentUser;
            i++;
        }
        await UpsertHeaderAsync(itemCode, currentUser, now);
        await beasContext.SaveChangesAsync();
    }

    // ---------- helpers ----------

    private async Task EnsureCanModifyAsync(string itemCode)
    {
        var header = await beasContext.RoutingHeaders.AsNoTracking()
            .Where(h => h.ItemCode == itemCode)
            .Select(h => h.CanModify)
            .FirstOrDefaultAsync();
        // A missing header reads as null here and is not refused; UpsertHeaderAsync creates it
        // unlocked after this check has passed.
        if (header == 0)
            throw new UnauthorizedAccessException(
                $"Routing for '{itemCode}' is locked (CanModify = 0).");
    }

    private async Task<int> NextPositionIdAsync(string itemCode, int step)
    {
        // Casting to int? makes MaxAsync return null for an item with no lines rather than
        // throwing, and the null then counts as 0.
        var maxPos = await beasContext.ItemRoutings.AsNoTracking()
            .Where(x => x.ItemCode == itemCode)
            .MaxAsync(x => (int?)x.PositionId);
        return (maxPos ?? 0) + step;
    }

    /// <summary>
    /// Returns (newSortId, newPositionText, moveSortFrom).
    /// moveSortFrom is the sort id of the line the new one follows; lines sorted after it are shifted up by 1.
    /// 0 means no shift needed (appended at end).
    /// </summary>
    private async Task<(int newSort, string newText, int moveSortFrom)> CalculateSortPositionAsync(
        string itemCode,
        int? insertAfterPositionId,
        int step)
    {
        var rows = await beasContext.ItemRoutings.AsNoTracking()
            .Where(x => x.ItemCode == itemCode)
            .Select(x => new SortRow
            {
                PositionId = x.PositionId,
                SortId = x.SortId,
                PositionText = x.PositionText
            })
            .ToListAsync();

        // Lines without a sort id count as 0, so an empty or all-null list appends at sort id 1.
        var maxSort = rows.Count == 0 ? 0 : rows.Max(r => r.SortId ?? 0);
        // Position texts that are not integers count as 0 here, so only numeric texts raise the
        // base for new texts.
        var maxPosText = rows
            .Select(r => int.TryParse(r.PositionText, out var v) ? v : 0)
            .DefaultIfEmpty(0).Max();

        if (insertAfterPositionId.HasValue)
        {
            var prev = rows.FirstOrDefault(r => r.PositionId == insertAfterPositionId.Value);
            // If the anchor line is absent or has no sort id, control falls through to the append
            // case below.
            if (prev is not null && prev.SortId is not null)
            {
                var prevSort = prev.SortId.Value;
                var newSort = prevSort + 1;

                // The next line is the nearest sort id after the anchor, so the new text is placed
                // between the anchor and its immediate successor.
                var next = rows
                    .Where(r => r.SortId is not null && r.SortId.Value > prevSort)
                    .OrderBy(r => r.SortId)
                    .FirstOrDefault();

                var prevPosNum = int.TryParse(prev.PositionText, out var pn) ? pn : maxPosText;
                string newText;
                if (next is not null)
                {
                    // An unparsable next text is treated as one step past the anchor, so the
                    // midpoint still falls between them.
                    var nextPosNum = int.TryParse(next.PositionText, out var np) ? np : prevPosNum + step;
                    // Texts 20 and 30 give the midpoint 25. Texts 20 and 21 give 20 because of
                    // integer division, which is not above the anchor, so the text falls back to
                    // the highest numeric text plus the step.
                    var biased = prevPosNum + (nextPosNum - prevPosNum) / 2;
                    newText = biased > prevPosNum ? biased.ToString() : (maxPosText + step).ToString();
                }
                else
                {
                    newText = (maxPosText + step).ToString();
                }

                return (newSort, newText, prevSort);
            }
        }

        // Appending gives one past the highest sort id and the highest numeric text plus the step,
        // with no shift.
        return (maxSort + 1, (maxPosText + step).ToString(), 0);
    }

    private async Task UpsertHeaderAsync(string itemCode, string currentUser, DateTime now)
    {
        var header = await beasContext.RoutingHeaders
            .FirstOrDefaultAsync(h => h.ItemCode == itemCode);

        // A routing without a header gets one with CanModify = 1, so it passes the lock check on
        // later calls.
        if (header is null)
        {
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
        else
        {
            // An existing header only gets its modified stamp; its CanModify flag is left as it
            // is.
            header.ModifiedTimestamp = now;
            header.ModifiedUser = currentUser;
        }
    }

    /// <summary>
    /// A projection of the three columns that CalculateSortPositionAsync needs, so full routing
    /// entities are not loaded.
    /// </summary>
    private sealed class SortRow
    {
        public int PositionId { get; set; }
        public int? SortId { get; set; }
        public string? PositionText { get; set; }
    }
}
