using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemRoutings
{
    /// <summary>
    /// Service implementation for managing 'ItemRouting' lines and their attached tools.
    /// Every change also refreshes the item's routing header.
    /// </summary>
    public partial class ItemRoutingsService : IItemRoutingsRepository
    {

    public Task<ItemRoutingDto?> GetByKeyAsync(string itemCode, int positionId) =>
        Get().FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.PositionId == positionId);
        public IQueryable<global::BeasBusiness.Models.Item.ItemRouting.ItemRoutingDto> Get() => beasContext.ItemRoutings.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.ItemRouting.ItemRoutingMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;
        private readonly ISystemSettingsRepository settingsService;

        public ItemRoutingsService(
            BeasDbContext beasContext,
            ISystemSettingsRepository settingsService)
        {
            this.beasContext = beasContext;
            this.settingsService = settingsService;
        }

        /// <summary>
        /// Creates a routing line on an Item. PositionId is the item's current maximum plus
        /// st_apl_schritt. SortId and PositionText are derived by CalculateSortPositionAsync:
        /// appended to the end, or, with insertAfterPositionId, placed right after that line,
        /// in which case every following SortId is shifted up by one. An empty PositionText or
        /// OperationType and a missing factor or quantity are filled from the system settings.
        /// </summary>
        public async Task<ItemRoutingDto> CreateAsync(ItemRoutingDto dto, string currentUser, int? insertAfterPositionId = null)
        {
            ItemRoutingDomain entity = ItemRoutingMapper.FromDtoToDomain(dto);
            entity.Validate();

            string itemCode = dto.ItemCode.Trim();
            await EnsureCanModifyAsync(itemCode);

            IReadOnlyDictionary<string, string> appSettings = await settingsService.GetMapAsync(
                new List<string> { "st_apl_schritt", "st_apl_je", "st_apl_zeit", "agtypdefault" });

            int step = appSettings.Int("st_apl_schritt", 10);
            int defaultQtyPerTime = appSettings.Int("st_apl_je", 1);
            int defaultFactor = appSettings.Int("st_apl_zeit", 1);
            string defaultOperationType = appSettings.String("agtypdefault") ?? string.Empty;

            int positionId = await NextPositionIdAsync(itemCode, step);
            (int sortId, string positionText, int moveSortFrom) = await CalculateSortPositionAsync(itemCode, insertAfterPositionId, step);

            if (moveSortFrom > 0)
            {
                var lines = await beasContext.ItemRoutings
                    .Where(x => x.ItemCode == itemCode && x.SortId != null && x.SortId > moveSortFrom)
                    .ToListAsync();

                // These tracked changes are written by the same SaveChangesAsync as the new line
                // and the header.
                foreach (ItemRoutingDB line in lines)
                    line.SortId = (line.SortId ?? 0) + 1;
            }

            // One timestamp serves as both creation and modification time, for the line and for
            // the header.
            DateTime now = DateTime.Now;

            ItemRoutingDB db = ItemRoutingMapper.FromDtoToDb(dto);
            db.PositionId = positionId;
            db.SortId = sortId;

            // The derived PositionText is used only when the caller gives none. The derived SortId
            // is always used.
            if (string.IsNullOrEmpty(dto.PositionText))
                db.PositionText = positionText;

            if (string.IsNullOrEmpty(dto.OperationType))
                db.OperationType = defaultOperationType;

            // Only null falls back to the setting. An explicit 0 from the caller is kept.
            db.FactorPerProductionUoM = dto.FactorPerProductionUoM ?? defaultFactor;
            db.QuantityPerTime = dto.QuantityPerTime ?? defaultQtyPerTime;
            db.CreatedTimestamp = now;
            db.CreatedUser = currentUser;
            db.ModifiedTimestamp = now;
            db.ModifiedUser = currentUser;

            beasContext.ItemRoutings.Add(db);
            // The header is added or updated before saving, so it is written in the same
            // SaveChangesAsync as the line.
            await UpsertHeaderAsync(itemCode, currentUser, now);
            await beasContext.SaveChangesAsync();

            // The line is read back after saving, so the caller gets the stored values.
            return await GetByKeyAsync(itemCode, positionId);
        }

        /// <summary>Updates an existing routing line by (ItemCode, PositionId).</summary>
        public async Task<ItemRoutingDto> UpdateAsync(string itemCode, int positionId, ItemRoutingDto dto, string currentUser)
        {
            // A PositionId of 0 counts as missing.
            if (positionId == 0)
                throw FieldValidationException.Required(nameof(dto.PositionId));

            ItemRoutingDomain entity = ItemRoutingMapper.FromDtoToDomain(dto);
            entity.Validate();

            await EnsureCanModifyAsync(itemCode);

            ItemRoutingDB? db = await beasContext.ItemRoutings
                .FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.PositionId == positionId);

            if (db is null)
                throw new EntityNotFoundException("ITEM_ROUTING_LINE", itemCode, positionId);

            ItemRoutingMapper.ApplyDtoToDb(dto, db);

            DateTime now = DateTime.Now;
            db.ModifiedTimestamp = now;
            db.ModifiedUser = currentUser;

            await UpsertHeaderAsync(itemCode, currentUser, now);
            await beasContext.SaveChangesAsync();

            return await GetByKeyAsync(itemCode, positionId);
        }

        /// <summary>
        /// Deletes a routing line together with the tools attached to it. The SortIds of the
        /// remaining lines are not compacted.
        /// </summary>
        public async Task DeleteAsync(string itemCode, int positionId, string currentUser)
        {
            await EnsureCanModifyAsync(itemCode);

            ItemRoutingDB? db = await beasContext.ItemRoutings
                .FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.PositionId == positionId);

            if (db is null)
                throw new EntityNotFoundException("ITEM_ROUTING_LINE", itemCode, positionId);

            // Tools used at this routing line.
            await beasContext.ItemRoutingTools
                .Where(t => t.ItemCode == itemCode && t.PositionId == positionId)
                .ExecuteDeleteAsync();

            // ExecuteDeleteAsync above runs against the database at once, while this removal and
            // the header update wait for SaveChangesAsync.
            beasContext.ItemRoutings.Remove(db);

            await UpsertHeaderAsync(itemCode, currentUser, DateTime.Now);
            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Re-sequences every routing line on one item in its current SortId-then-PositionId
        /// order: SortId becomes 1..N and PositionText becomes SortId × st_apl_schritt.
        /// PositionId itself is never touched.
        /// </summary>
        public async Task RenumberAsync(string itemCode, string currentUser)
        {
            await EnsureCanModifyAsync(itemCode);

            IReadOnlyDictionary<string, string> appSettings = await settingsService.GetMapAsync(
                new List<string> { "st_apl_schritt" });

            int step = appSettings.Int("st_apl_schritt", 10);

            // PositionId breaks ties between equal SortIds, so the resulting order does not depend
            // on row order.
            var lines = await beasContext.ItemRoutings
                .Where(x => x.ItemCode == itemCode)
                .OrderBy(x => x.SortId)
                .ThenBy(x => x.PositionId)
                .ToListAsync();

            DateTime now = DateTime.Now;

            int sortId = 1;
            foreach (ItemRoutingDB line in lines)
            {
                line.SortId = sortId;
                // With a step of 10 the lines get 10, 20, 30 and so on, whatever their earlier
                // PositionText was.
                line.PositionText = (sortId * step).ToString();
                line.ModifiedTimestamp = now;
                line.ModifiedUser = currentUser;
                sortId++;
            }

            await UpsertHeaderAsync(itemCode, currentUser, now);
            await beasContext.SaveChangesAsync();
        }

        // ----------------------------------------------------------------
        // Private helpers
        // ----------------------------------------------------------------

        private async Task EnsureCanModifyAsync(string itemCode)
        {
            // With no header row the result is null, not 0, so an item without a header can be
            // modified. Every value except 0 allows changes.
            int? canModify = await beasContext.RoutingHeaders
                .AsNoTracking()
                .Where(h => h.ItemCode == itemCode)
                .Select(h => h.CanModify)
                .FirstOrDefaultAsync();

            if (canModify == 0)
                throw new UnauthorizedAccessException(
                    $"Routing for '{itemCode}' is locked (CanModify = 0).");
        }

        /// <summary>The next PositionId for this item: the current maximum (0 if none) plus step.</summary>
        private async Task<int> NextPositionIdAsync(string itemCode, int step)
        {
            // The cast makes MaxAsync return null for an item with no lines, where a non-nullable
            // max would throw.
            int? maxId = await beasContext.ItemRoutings
                .AsNoTracking()
                .Where(x => x.ItemCode == itemCode)
                .MaxAsync(x => (int?)x.PositionId);

            // With a max of 30 and a step of 10 this gives 40. The first line on an item gets the
            // step itself.
            return (maxId ?? 0) + step;
        }

        private class SortRow
        {
            public int PositionId { get; set; }
            public int? SortId { get; set; }
            public string? PositionText { get; set; }
        }

        /// <summary>
        /// Derives SortId and PositionText for a new routing line.
        ///
        /// Two modes:
        ///  - no `insertAfterPositionId` (or that line has no SortId): appended to the end —
        ///    max(sortId) + 1, paired with the current max PositionText + `step`.
        ///  - with `insertAfterPositionId`: the SortId right after that line's, and a PositionText
        ///    midway between that line's and its successor's, falling back to max PositionText +
        ///    `step` when there is no successor or no room in between.
        /// `moveSortFrom` is that line's SortId in the insert case, so the caller shifts every
        /// following SortId up by one to make space — see CreateAsync(). Always 0 for a plain append.
        /// </summary>
        private async Task<(int SortId, string PositionText, int MoveSortFrom)> CalculateSortPositionAsync(
            string itemCode, int? insertAfterPositionId, int step)
        {
            List<SortRow> rows = await beasContext.ItemRoutings
                .AsNoTracking()
                .Where(x => x.ItemCode == itemCode)
                .Select(x => new SortRow
                {
                    PositionId = x.PositionId,
                    SortId = x.SortId,
                    PositionText = x.PositionText
                })
                .ToListAsync();

            // Lines with a null SortId count as 0 here.
            int maxSortId = rows.Count == 0 ? 0 : rows.Max(r => r.SortId ?? 0);
            // A PositionText that is not an integer counts as 0. DefaultIfEmpty keeps Max from
            // throwing on an item with no lines.
            int maxPositionText = rows
                .Select(r => int.TryParse(r.PositionText, out int pt) ? pt : 0)
                .DefaultIfEmpty(0)
                .Max();

            if (insertAfterPositionId.HasValue)
            {
                var prev = rows.FirstOrDefault(r => r.PositionId == insertAfterPositionId.Value);
                // An unknown PositionId or a line without a SortId falls through to a plain
                // append.
                if (prev is not null && prev.SortId is not null)
                {
                    int prevSort = prev.SortId.Value;
                    // The successor is picked by SortId, not by PositionText.
                    var next = rows
                        .Where(r => r.SortId is not null && r.SortId.Value > prevSort)
                        .OrderBy(r => r.SortId)
                        .FirstOrDefault();

                    // An unparsable PositionText on the previous line is treated as the current
                    // maximum.
                    int prevPt = int.TryParse(prev.PositionText, out int pp) ? pp : maxPositionText;
                    string newPt;
                    if (next is not null)
                    {
                        int nextPt = int.TryParse(next.PositionText, out int np) ? np : prevPt + step;
                        // Integer midpoint: a previous PositionText of 10 and a next of 20 give
                        // 15, but 10 and 11 give 10, which is not above 10, so max PositionText +
                        // step is used instead. A next value below the previous one also lands in
                        // that fallback.
                        int mid = prevPt + (nextPt - prevPt) / 2;
                        newPt = mid > prevPt ? mid.ToString() : (maxPositionText + step).ToString();
                    }
                    else
                    {
                        newPt = (maxPositionText + step).ToString();
                    }

                    // prevSort is returned as moveSortFrom so the caller shifts every SortId above
                    // it.
                    return (prevSort + 1, newPt, prevSort);
                }
            }

            // For a max SortId of 3, a max PositionText of 30 and a step of 10 this gives (4,
            // "40", 0).
            return (maxSortId + 1, (maxPositionText + step).ToString(), 0);
        }

        private async Task UpsertHeaderAsync(string itemCode, string currentUser, DateTime now)
        {
            RoutingHeaderDB? existing = await beasContext.RoutingHeaders
                .FirstOrDefaultAsync(h => h.ItemCode == itemCode);

            // An existing header gets new change data only. Its CanModify stays as it is.
            if (existing is not null)
            {
                existing.ModifiedTimestamp = now;
                existing.ModifiedUser = currentUser;
            }
            else
            {
                // A missing header is created with CanModify = 1, so the item stays modifiable.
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
    }
}
