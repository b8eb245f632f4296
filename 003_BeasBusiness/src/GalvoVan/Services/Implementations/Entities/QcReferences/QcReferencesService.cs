/*
 * Reads, creates, updates, deletes and orders QC references while keeping Points and SortId
 * consistent across all references of one item. A write first normalizes the DTO, maps and
 * validates it as a domain object, and checks that the referenced item, plan, partner, warehouse
 * and version exist. It then loads every tracked reference of the item, so QcReferenceRanking is
 * reapplied to the whole group before a single save. Reads go through Get, which every create and
 * update also uses to return its result.
 */
using LinqKit;
using BeasBusiness.Data;
using BeasBusiness.Models.QcReference;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Mappings.Entities.QcReference;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;

namespace BeasBusiness.Services.Implementations.Entities.QcReferences
{
    public partial class QcReferencesService(
        BeasDbContext beasContext,
        ISystemSettingsRepository systemSettings) : IQcReferencesRepository
    {
        /// <summary>
        /// Left joins keep references whose plan, partner or item is missing; those columns come
        /// through as null. Only plans with an empty CustomerId are joined, the same filter
        /// EnsureReferencesExistAsync applies.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.QcReference.QcReferenceDto> Get() => from r in beasContext.QcReferences.AsNoTracking().AsExpandable() join p in beasContext.QcInspectionPlans.AsNoTracking().Where(p => p.CustomerId == "") on r.InspectionPlanId equals p.ItemCode into plans from plan in plans.DefaultIfEmpty() join b in beasContext.BusinessPartners.AsNoTracking() on r.CardCode equals b.CardCode into partners from partner in partners.DefaultIfEmpty() join i in beasContext.Items.AsNoTracking() on r.ItemCode equals i.ItemCode into items from item in items.DefaultIfEmpty() select global::BeasBusiness.Mappings.Entities.QcReference.QcReferenceMapper.FromDbToDto.Invoke(r, plan, partner != null ? partner.CardName : null, item != null ? item.InventoryUoMCode : null);
        public const string ExtendedRulesSetupKey = "qsextentedrule";
        private const string SetupYes = "J";
        /// <summary>
        /// Attempts one to four catch a collision; on the fifth, the DbUpdateException is no longer
        /// caught and propagates.
        /// </summary>
        private const int MaxNumberAttempts = 5;

        public Task<QcReferenceDto?> GetByKeyAsync(int number)
        {
            return Get().FirstOrDefaultAsync(x => x.Number == number);
        }

        public async Task<QcReferenceDto> CreateAsync(QcReferenceDto dto, string currentUser)
        {
            Normalize(dto);
            var domain = QcReferenceMapper.FromDtoToDomain(dto);
            domain.Validate();
            await EnsureReferencesExistAsync(domain);

            // The list is loaded before the new row exists, so the new entity is added to it by
            // hand and ranked together with its siblings.
            var itemReferences = await TrackedReferencesOfItemAsync(domain.ItemCode);
            var now = DateTime.Now;

            var db = new QcReferenceDB
            {
                ItemCode = domain.ItemCode,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };
            QcReferenceMapper.ApplyDomainToDb(domain, db);
            itemReferences.Add(db);
            // A colliding insert is retried with a freshly computed number: the number is
            // only reserved by the save, so under concurrency it may already be taken.
            await InsertRankedAsync(db, itemReferences);
            return await Get().FirstAsync(x => x.Number == db.Number);
        }

        public async Task<QcReferenceDto> UpdateAsync(int number, QcReferenceDto dto, string currentUser)
        {
            var db = await beasContext.QcReferences
                .FirstOrDefaultAsync(x => x.Number == number)
                ?? throw new EntityNotFoundException("QC_REFERENCE", number);

            // An update cannot change the item code: the stored code overwrites whatever the
            // caller sent, so the ranked group stays the same.
            dto.ItemCode = db.ItemCode ?? "";
            Normalize(dto);
            var domain = QcReferenceMapper.FromDtoToDomain(dto);
            domain.Validate();
            await EnsureReferencesExistAsync(domain);

            QcReferenceMapper.ApplyDomainToDb(domain, db);
            db.ModifiedTimestamp = DateTime.Now;
            db.ModifiedUser = currentUser;
            // EF returns the already tracked instance for the edited row, so the re-ranking sees
            // the values just applied to it.
            ApplyRanking(await TrackedReferencesOfItemAsync(domain.ItemCode));

            await beasContext.SaveChangesAsync();
            return await Get().FirstAsync(x => x.Number == number);
        }

        public async Task DeleteAsync(int number)
        {
            var db = await beasContext.QcReferences
                .FirstOrDefaultAsync(x => x.Number == number)
                ?? throw new EntityNotFoundException("QC_REFERENCE", number);

            // The deleted row is taken out of the list before renumbering, so it holds no
            // position; Remove on the set only marks it for deletion.
            var itemReferences = await TrackedReferencesOfItemAsync((db.ItemCode ?? "").Trim());
            itemReferences.Remove(db);
            beasContext.QcReferences.Remove(db);
            // Closing the gap keeps the invariant "1..n without gaps" even though the
            // stored points are not rewritten by the delete.
            CloseSortGaps(itemReferences);
            await beasContext.SaveChangesAsync();
        }

        public async Task RankAsync(string itemCode)
        {
            ApplyRanking(await TrackedReferencesOfItemAsync(itemCode.Trim()));
            await beasContext.SaveChangesAsync();
        }

        public async Task ReorderAsync(string itemCode, IReadOnlyList<int> numbers)
        {
            // Manual order is refused unless the extended-rules setup value is J.
            if (!await ExtendedRulesActiveAsync())
                throw QcReferenceRefusals.ManualOrderDisabled();

            var trimmedItemCode = itemCode.Trim();
            var itemReferences = (await TrackedReferencesOfItemAsync(trimmedItemCode))
                .ToDictionary(reference => reference.Number);

            var submitted = new HashSet<int>(numbers);
            // The submitted list must match the current set exactly: same count, no duplicates,
            // and every number known. For references 4, 7 and 9, the list [9, 4, 7] passes, while
            // [9, 4] or [9, 4, 4] is rejected as outdated.
            if (numbers.Count != itemReferences.Count
                || submitted.Count != numbers.Count
                || !numbers.All(itemReferences.ContainsKey))
                throw QcReferenceRefusals.OrderOutdated(trimmedItemCode);

            // List position becomes SortId starting at 1, so [9, 4, 7] gives 9 SortId 1, 4 SortId
            // 2 and 7 SortId 3; Points are not touched.
            for (var index = 0; index < numbers.Count; index++)
                itemReferences[numbers[index]].SortId = index + 1;

            await beasContext.SaveChangesAsync();
        }

        private static void Normalize(QcReferenceDto dto)
        {
            dto.ItemCode = dto.ItemCode.Trim();
            // A blank type becomes a single space rather than null, unlike the optional fields
            // trimmed below.
            dto.Type = string.IsNullOrWhiteSpace(dto.Type) ? " " : dto.Type.Trim();
            dto.InspectionPlanId = TrimToNull(dto.InspectionPlanId);
            dto.RuleId = TrimToNull(dto.RuleId);
            dto.CardCode = TrimToNull(dto.CardCode);
            dto.WhsCode = TrimToNull(dto.WhsCode);
            dto.Version = TrimToNull(dto.Version);
            dto.Bitmap = TrimToNull(dto.Bitmap);
            dto.UDF1 = TrimToNull(dto.UDF1);
            dto.UDF2 = TrimToNull(dto.UDF2);
            dto.UDF3 = TrimToNull(dto.UDF3);
            dto.UDF4 = TrimToNull(dto.UDF4);
        }

        private async Task EnsureReferencesExistAsync(QcReferenceDomain domain)
        {
            if (!await beasContext.Items.AnyAsync(item => item.ItemCode == domain.ItemCode))
                throw FieldValidationException.ReferenceNotFound("ItemCode", "ITEM", domain.ItemCode);

            // Unlike the optional fields below, the inspection plan is checked unconditionally,
            // and only against plans with an empty CustomerId.
            if (!await beasContext.QcInspectionPlans.AnyAsync(
                    plan => plan.ItemCode == domain.InspectionPlanId && plan.CustomerId == ""))
                throw FieldValidationException.ReferenceNotFound("InspectionPlanId", "QC_INSPECTION_PLAN", domain.InspectionPlanId);

            if (domain.CardCode != null
                && !await beasContext.BusinessPartners.AnyAsync(partner => partner.CardCode == domain.CardCode))
                throw FieldValidationException.ReferenceNotFound("CardCode", "BUSINESS_PARTNER", domain.CardCode);

            if (domain.WhsCode != null
                && !await beasContext.Warehouses.AnyAsync(warehouse => warehouse.WhsCode == domain.WhsCode))
                throw FieldValidationException.ReferenceNotFound("WhsCode", "WAREHOUSE", domain.WhsCode);

            if (domain.Version != null
                && !await beasContext.ItemVersions.AnyAsync(
                    version => version.ItemCode == domain.ItemCode && version.Version == domain.Version))
                throw FieldValidationException.ReferenceNotFound("Version", "ITEM_VERSION", domain.Version);
        }

        private Task<List<QcReferenceDB>> TrackedReferencesOfItemAsync(string itemCode)
        {
            return beasContext.QcReferences
                .Where(reference => reference.ItemCode == itemCode)
                .ToListAsync();
        }

        private async Task InsertRankedAsync(QcReferenceDB db, IReadOnlyCollection<QcReferenceDB> itemReferences)
        {
            for (var attempt = 1; ; attempt++)
            {
                // The number is recomputed on every attempt as the table-wide maximum plus one,
                // and an empty table gives 1. With numbers up to 41, the new reference gets 42.
                db.Number = (await beasContext.QcReferences.AsNoTracking().MaxAsync(reference => (int?)reference.Number) ?? 0) + 1;
                beasContext.QcReferences.Add(db);
                // Ranking runs after the number is set because ApplyRanking keys the group by
                // Number.
                ApplyRanking(itemReferences);

                try
                {
                    await beasContext.SaveChangesAsync();
                    return;
                }
                catch (DbUpdateException) when (attempt < MaxNumberAttempts)
                {
                    // Only a taken number is retried; any other failure is rethrown.
                    beasContext.Entry(db).State = EntityState.Detached;
                    // The entity was detached above, so the next loop's Add inserts it again with
                    // a new number; this check reads the table without tracking.
                    if (!await beasContext.QcReferences.AsNoTracking().AnyAsync(reference => reference.Number == db.Number))
                        throw;
                }
            }
        }

        private static void ApplyRanking(IReadOnlyCollection<QcReferenceDB> itemReferences)
        {
            // Keyed by Number, so every reference in the group needs a distinct number; a
            // duplicate would make ToDictionary throw.
            var byNumber = itemReferences.ToDictionary(reference => reference.Number);
            foreach (var calculated in QcReferenceRanking.Rank(itemReferences))
            {
                var db = byNumber[calculated.Number];
                db.Points = calculated.Points;
                db.SortId = calculated.SortId;
            }
        }

        private static void CloseSortGaps(IReadOnlyCollection<QcReferenceDB> itemReferences)
        {
            // References without a SortId go last, and ties fall back to Number. For example,
            // SortIds 1, 3 and null on numbers 5, 6 and 2 become 1, 2 and 3.
            var byDeterminingOrder = itemReferences
                .OrderBy(reference => reference.SortId ?? int.MaxValue)
                .ThenBy(reference => reference.Number)
                .ToList();
            for (var index = 0; index < byDeterminingOrder.Count; index++)
                byDeterminingOrder[index].SortId = index + 1;
        }

        private async Task<bool> ExtendedRulesActiveAsync()
        {
            var setups = await systemSettings.GetMapAsync([ExtendedRulesSetupKey]);
            // A missing key, or any value other than J after trimming, including null, counts as
            // off.
            return setups.TryGetValue(ExtendedRulesSetupKey, out var value) && value?.Trim() == SetupYes;
        }

        // A blank value is stored as NULL.
        private static string? TrimToNull(string? value)
            => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
