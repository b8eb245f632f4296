/*
 * Maintains the material lines of an item's bill of materials: reads them as DTOs, and creates,
 * updates, deletes and renumbers them. Each write first checks the item's bill-of-materials header
 * for a lock, then changes tracked rows. It then touches or creates that header through
 * UpsertHeaderAsync and commits everything with one SaveChangesAsync call. Creation reads a step
 * size and a default quantity from system settings, takes the next position id from the highest
 * existing one, and places the line in the sort order, shifting later rows when it is inserted
 * after a given position. Create and update return the saved line re-read through Get.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item.ItemMaterial;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemMaterials
{
    public partial class ItemMaterialsService : IItemMaterialsRepository
    {
        /// <summary>
        /// Shared by all helpers: their tracked edits are only persisted by the single
        /// SaveChangesAsync at the end of each public write method.
        /// </summary>
        private readonly BeasDbContext beasContext;
        private readonly ISystemSettingsRepository settingsService;

        public ItemMaterialsService(BeasDbContext beasContext, ISystemSettingsRepository settingsService)
        {
            this.beasContext = beasContext;
            this.settingsService = settingsService;
        }

        /// <summary>
        /// Untracked projection, so callers can compose further filters before it runs, and the
        /// DTOs it yields are detached snapshots.
        /// </summary>
        public IQueryable<ItemMaterialDto> Get() =>
            beasContext.ItemMaterials.AsNoTracking().Select(ItemMaterialMapper.FromDbToDto);

        /// <summary>
        /// Yields null when no line matches both the item code and the position id.
        /// </summary>
        public Task<ItemMaterialDto?> GetByKeyAsync(string itemCode, int positionId)
        {
            return Get()
                .FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.PositionId == positionId);
        }

        public async Task<ItemMaterialDto> CreateAsync(ItemMaterialDto dto, string currentUser,
            int? insertAfterPositionId = null)
        {
            // Validation runs on the domain form before any query, so invalid input fails without
            // touching the database.
            ItemMaterialMapper.FromDtoToDomain(dto).Validate();
            // The trimmed code is what the lock check, numbering, shifting and header lookup use.
            var itemCode = dto.ItemCode.Trim();

            // The material is only checked when one is given; a blank material code passes.
            if (!string.IsNullOrWhiteSpace(dto.MaterialCode) &&
                !await beasContext.Items.AsNoTracking().AnyAsync(i => i.ItemCode == dto.MaterialCode))
                throw new ArgumentException(
                    $"Material '{dto.MaterialCode}' is not registered in the item master.");

            await EnsureCanModifyAsync(itemCode);

            // Step and default quantity come from these two settings, with 10 and 1 supplied to
            // Int alongside each key.
            var settings = await settingsService.GetMapAsync(new[] { "st_stl_schritt", "st_stl_je" });
            var step = settings.Int("st_stl_schritt", 10);
            var defaultQuantityPer = (decimal)settings.Int("st_stl_je", 1);

            // Example: existing position ids 10, 20 and 40 with step 10 give 50; an item with no
            // lines gives 10.
            var positionId = await NextPositionIdAsync(itemCode, step);
            var (newSortId, newPositionText, moveSortFrom) =
                await CalculateSortPositionAsync(itemCode, insertAfterPositionId, step);

            // moveSortFrom is the sort id of the line inserted after, or 0 when appending.
            // Example: sort ids 1, 2, 3 and insertion after sort 2 move the third row to 4,
            // freeing 3 for the new line. Rows with a null SortId are left as they are.
            if (moveSortFrom > 0)
            {
                var toShift = await beasContext.ItemMaterials
                    .Where(x => x.ItemCode == itemCode && x.SortId != null && x.SortId > moveSortFrom)
                    .ToListAsync();
                foreach (var row in toShift)
                    row.SortId = row.SortId + 1;
            }

            var now = DateTime.Now;
            var db = ItemMaterialMapper.FromDtoToDb(dto);
            db.PositionId = positionId;
            db.SortId = newSortId;

            // A caller-supplied position text is kept; the computed one only fills an empty value.
            if (string.IsNullOrEmpty(dto.PositionText))
                db.PositionText = newPositionText;

            // A null quantity takes the default from settings.
            db.QuantityPer = dto.QuantityPer ?? defaultQuantityPer;
            db.CreatedTimestamp = now;
            db.CreatedUser = currentUser;
            db.ModifiedTimestamp = now;
            db.ModifiedUser = currentUser;

            beasContext.ItemMaterials.Add(db);
            // The header change is queued before saving so it commits together with the new line.
            await UpsertHeaderAsync(itemCode, currentUser, now);
            await beasContext.SaveChangesAsync();

            return await GetByKeyAsync(itemCode, positionId);
        }

        public async Task<ItemMaterialDto> UpdateAsync(string itemCode, int positionId,
            ItemMaterialDto dto, string currentUser)
        {
            // A zero position id is rejected before validation or any query.
            if (positionId == 0)
                throw FieldValidationException.Required(nameof(ItemMaterialDto.PositionId));

            ItemMaterialMapper.FromDtoToDomain(dto).Validate();
            await EnsureCanModifyAsync(itemCode);

            var db = await beasContext.ItemMaterials
                .FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.PositionId == positionId);

            if (db is null)
                throw new EntityNotFoundException("ITEM_BOM_LINE", itemCode, positionId);

            // The material is only re-checked and replaced when it is non-blank and differs from
            // the stored one.
            if (!string.IsNullOrWhiteSpace(dto.MaterialCode) && dto.MaterialCode != db.MaterialCode)
            {
                var materialExists = await beasContext.Items
                    .AsNoTracking()
                    .AnyAsync(i => i.ItemCode == dto.MaterialCode);
                if (!materialExists)
                    throw new ArgumentException(
                        $"Material '{dto.MaterialCode}' is not registered in the item master.");
                db.MaterialCode = dto.MaterialCode.Trim();
            }

            ItemMaterialMapper.ApplyDtoToDb(dto, db);

            var now = DateTime.Now;
            db.ModifiedTimestamp = now;
            db.ModifiedUser = currentUser;

            await UpsertHeaderAsync(itemCode, currentUser, now);
            await beasContext.SaveChangesAsync();

            return await GetByKeyAsync(itemCode, positionId);
        }

        public async Task DeleteAsync(string itemCode, int positionId, string currentUser)
        {
            await EnsureCanModifyAsync(itemCode);

            var db = await beasContext.ItemMaterials
                .FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.PositionId == positionId);

            if (db is null)
                throw new EntityNotFoundException("ITEM_BOM_LINE", itemCode, positionId);

            // Removal leaves gaps in sort ids and position texts, which RenumberAsync can close.
            beasContext.ItemMaterials.Remove(db);
            await UpsertHeaderAsync(itemCode, currentUser, DateTime.Now);
            await beasContext.SaveChangesAsync();
        }

        public async Task RenumberAsync(string itemCode, string currentUser)
        {
            await EnsureCanModifyAsync(itemCode);

            var settings = await settingsService.GetMapAsync(new[] { "st_stl_schritt" });
            var step = settings.Int("st_stl_schritt", 10);

            // Ties in SortId are broken by PositionId so the renumbered order is deterministic.
            var rows = await beasContext.ItemMaterials
                .Where(x => x.ItemCode == itemCode)
                .OrderBy(x => x.SortId)
                .ThenBy(x => x.PositionId)
                .ToListAsync();

            var now = DateTime.Now;
            var counter = 1;

            // Example: with step 10, three rows get sort ids 1, 2, 3 and position texts "10",
            // "20", "30"; position ids are not changed.
            foreach (var row in rows)
            {
                row.SortId = counter;
                row.PositionText = (counter * step).ToString();
                row.ModifiedTimestamp = now;
                row.ModifiedUser = currentUser;
                counter++;
            }

            await UpsertHeaderAsync(itemCode, currentUser, now);
            await beasContext.SaveChangesAsync();
        }

        // ---- helpers ----

        private async Task EnsureCanModifyAsync(string itemCode)
        {
            // When no header exists, the query yields the default of CanModify's type.
            var canModify = await beasContext.BillOfMaterialHeaders
                .AsNoTracking()
                .Where(h => h.ItemCode == itemCode)
                .Select(h => h.CanModify)
                .FirstOrDefaultAsync();

            // Only a value of 0 blocks modification.
            if (canModify == 0)
                throw new UnauthorizedAccessException(
                    $"Bill of materials for '{itemCode}' is locked (CanModify = 0).");
        }

        private async Task<int> NextPositionIdAsync(string itemCode, int step)
        {
            var max = await beasContext.ItemMaterials
                .AsNoTracking()
                .Where(x => x.ItemCode == itemCode)
                .MaxAsync(x => (int?)x.PositionId) ?? 0;
            return max + step;
        }

        /// <summary>
        /// Returns the new sort id, the new position text, and the sort id above which existing
        /// rows must shift, where 0 means no shift.
        /// </summary>
        private async Task<(int SortId, string PositionText, int MoveSortFrom)> CalculateSortPositionAsync(
            string itemCode, int? insertAfterPositionId, int step)
        {
            var rows = await beasContext.ItemMaterials
                .AsNoTracking()
                .Where(x => x.ItemCode == itemCode)
                .Select(x => new SortRow { PositionId = x.PositionId, SortId = x.SortId, PositionText = x.PositionText })
                .ToListAsync();

            // Null sort ids count as 0, and position texts that are not integers count as 0 for
            // maxPos.
            var maxSort = rows.Count == 0 ? 0 : rows.Max(r => r.SortId ?? 0);
            var maxPos = rows.Select(r => int.TryParse(r.PositionText, out var pn) ? pn : 0).DefaultIfEmpty(0).Max();

            if (insertAfterPositionId.HasValue)
            {
                // If the given position is missing or has no sort id, the code falls through to
                // appending at the end.
                var prev = rows.FirstOrDefault(r => r.PositionId == insertAfterPositionId.Value);
                if (prev?.SortId is int prevSort)
                {
                    var newSortId = prevSort + 1;

                    var next = rows
                        .Where(r => r.SortId.HasValue && r.SortId.Value > prevSort)
                        .OrderBy(r => r.SortId)
                        .FirstOrDefault();

                    // A non-numeric position text on the previous line falls back to the highest
                    // number.
                    var prevPosNum = int.TryParse(prev.PositionText, out var ppParsed) ? ppParsed : maxPos;
                    string newPositionText;

                    if (next != null)
                    {
                        var nextPosNum = int.TryParse(next.PositionText, out var npParsed) ? npParsed : prevPosNum + step;
                        // Example: previous "20" and next "40" give "30"; previous "20" and next
                        // "21" give a midpoint of 20, not greater than 20, so the text becomes
                        // maxPos plus step.
                        var midPos = prevPosNum + (nextPosNum - prevPosNum) / 2;
                        newPositionText = midPos > prevPosNum
                            ? midPos.ToString()
                            : (maxPos + step).ToString();
                    }
                    else
                    {
                        // Inserting after the last sorted line numbers the new one after the
                        // highest existing number.
                        newPositionText = (maxPos + step).ToString();
                    }

                    return (newSortId, newPositionText, prevSort);
                }
            }

            // Append case. Example: maxSort 3, maxPos 30 and step 10 give sort id 4, text "40" and
            // no shift.
            return (maxSort + 1, (maxPos + step).ToString(), 0);
        }

        /// <summary>
        /// Only marks the header as changed or added; the caller's SaveChangesAsync persists it. A
        /// new header is created unlocked with CanModify 1.
        /// </summary>
        private async Task UpsertHeaderAsync(string itemCode, string currentUser, DateTime now)
        {
            var header = await beasContext.BillOfMaterialHeaders
                .FirstOrDefaultAsync(h => h.ItemCode == itemCode);

            if (header is not null)
            {
                header.ModifiedTimestamp = now;
                header.ModifiedUser = currentUser;
            }
            else
            {
                beasContext.BillOfMaterialHeaders.Add(new BillOfMaterialHeaderDB
                {
                    ItemCode = itemCode,
                    CanModify = 1,
                    CreatedTimestamp = now,
                    CreatedUser = currentUser,
                    ModifiedTimestamp = now,
                    ModifiedUser = currentUser,
                });
            }
        }

        /// <summary>
        /// Small projection of just the fields the sort calculation needs.
        /// </summary>
        private sealed class SortRow
        {
            public int PositionId { get; set; }
            public int? SortId { get; set; }
            public string? PositionText { get; set; }
        }
    }
}
