/*
 * Manages item versions through the EF Core context: the read queries project rows to DTOs without
 * tracking, while create, update and delete check or load rows and then save. Create and update
 * both map the DTO to a domain object that validates itself. They then copy it onto the row with
 * ApplyDomain and let ApplyStatusFlagsAsync override Release and Block from the matching status
 * rule. Create fills blank fields with defaults taken from the parent item. Update keeps the key
 * fixed and reapplies status flags only when the status text changes, and delete refuses while an
 * item still references the version.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item.ItemVersion;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemVersions
{
    public partial class ItemVersionsService(BeasDbContext beasContext) : IItemVersionsRepository
    {
        public IQueryable<ItemVersionStatusDto> GetStatuses() => beasContext.ItemVersionStatuses.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.ItemVersion.ItemVersionMapper.StatusFromDbToDto);
        public IQueryable<global::BeasBusiness.Models.Item.ItemVersion.ItemVersionDto> Get() => beasContext.ItemVersions.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.ItemVersion.ItemVersionMapper.FromDbToDto);
        /// <summary>
        /// A status rule holding this value in Release or Block leaves the row's current flag as it
        /// is, instead of overwriting it.
        /// </summary>
        private const int KeepVersionFlag = 2;

        /// <summary>
        /// Filters the projected Get query, so the key is matched on DTO fields; yields null when
        /// no version matches.
        /// </summary>
        public Task<ItemVersionDto> GetByKeyAsync(string itemCode, string version) =>
            Get().FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.Version == version);

        public async Task<ItemVersionDto> CreateAsync(ItemVersionDto dto)
        {
            ItemVersionDomain domain = ItemVersionMapper.FromDtoToDomain(dto);
            domain.Validate();

            // Trimmed keys are used for every lookup and stored on the new row, so " A1 " and "A1"
            // count as the same version.
            string itemCode = domain.ItemCode.Trim();
            string version = domain.Version.Trim();

            // Only the item name is read; it becomes the default Description below.
            var item = await beasContext.Items
                .AsNoTracking()
                .Where(i => i.ItemCode == itemCode)
                .Select(i => new { i.ItemName })
                .FirstOrDefaultAsync();

            if (item is null)
                throw new EntityNotFoundException("ITEM", [itemCode]);

            bool exists = await beasContext.ItemVersions
                .AnyAsync(x => x.ItemCode == itemCode && x.Version == version);

            if (exists)
                throw new AlreadyExistsException("ITEM_VERSION", [itemCode, version]);

            // Blank optional fields get defaults: Description from the item name, StlItemCode and
            // RoutingId from the item code.
            domain.Description = BlankToNull(domain.Description) ?? item.ItemName;
            domain.StlItemCode = BlankToNull(domain.StlItemCode) ?? itemCode;
            domain.RoutingId = BlankToNull(domain.RoutingId) ?? itemCode;

            // With no status given, the lowest status by database ordering is used; if the status
            // table is empty this stays null and no flags are applied.
            domain.Status = BlankToNull(domain.Status) ??
                await beasContext.ItemVersionStatuses
                    .AsNoTracking()
                    .OrderBy(s => s.Status)
                    .Select(s => s.Status)
                    .FirstOrDefaultAsync();

            var dbEntity = new ItemVersionDB
            {
                ItemCode = itemCode,
                Version = version
            };

            ApplyDomain(dbEntity, domain);
            // Runs after ApplyDomain so the status rule's flags take precedence over the Release
            // and Block copied from the DTO.
            await ApplyStatusFlagsAsync(dbEntity);

            beasContext.ItemVersions.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            // Maps the saved entity with the compiled form of the same projection Get uses, so the
            // returned DTO matches query results.
            return ExpressionCompileCache
                .CompileCached(ItemVersionMapper.FromDbToDto)
                .Invoke(dbEntity);
        }

        public async Task<ItemVersionDto> UpdateAsync(string itemCode, string version, ItemVersionDto dto)
        {
            // Only the DTO side is trimmed; the route values are compared exactly as given, using
            // ordinal comparison.
            if (!string.Equals(itemCode, dto.ItemCode?.Trim(), StringComparison.Ordinal) ||
                !string.Equals(version, dto.Version?.Trim(), StringComparison.Ordinal))
            {
                throw new ArgumentException("Item code and version cannot be changed.");
            }

            ItemVersionDomain domain = ItemVersionMapper.FromDtoToDomain(dto);
            domain.Validate();

            ItemVersionDB dbEntity = await FindAsync(itemCode, version);
            // Both sides are blank-normalized, so null and "  " count as the same status and do
            // not trigger flag reapplication.
            bool statusChanged = !string.Equals(
                BlankToNull(dbEntity.Status),
                BlankToNull(domain.Status),
                StringComparison.Ordinal);

            // A null Release or Block in the DTO keeps the stored flag (1 reads as true) rather
            // than the mapper's value.
            domain.Release = dto.Release is null ? dbEntity.Release == 1 : domain.Release;
            domain.Block = dto.Block is null ? dbEntity.Block == 1 : domain.Block;

            ApplyDomain(dbEntity, domain);

            // Flags are reapplied only on a status change, so manual flag edits survive saves that
            // keep the same status.
            if (statusChanged)
                await ApplyStatusFlagsAsync(dbEntity);

            await beasContext.SaveChangesAsync();

            return ExpressionCompileCache
                .CompileCached(ItemVersionMapper.FromDbToDto)
                .Invoke(dbEntity);
        }

        public async Task DeleteAsync(string itemCode, string version)
        {
            ItemVersionDB dbEntity = await FindAsync(itemCode, version);

            // Deletion is refused while any item points at this code and version through
            // IVersionCode.
            bool inUse = await beasContext.Items
                .AsNoTracking()
                .AnyAsync(i => i.ItemCode == itemCode && i.IVersionCode == version);

            if (inUse)
                throw new EntityInUseException("ITEM_VERSION", [itemCode, version], ["ITEM"]);

            beasContext.ItemVersions.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Returns a tracked entity, so later property changes are written by SaveChangesAsync.
        /// </summary>
        private async Task<ItemVersionDB> FindAsync(string itemCode, string version) =>
            await beasContext.ItemVersions.FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.Version == version)
            ?? throw new EntityNotFoundException("ITEM_VERSION", [itemCode, version]);

        private async Task ApplyStatusFlagsAsync(ItemVersionDB dbEntity)
        {
            if (dbEntity.Status is null)
                return;

            ItemVersionStatusDB? statusRule = await beasContext.ItemVersionStatuses
                .AsNoTracking()
                .FirstOrDefaultAsync(s => s.Status == dbEntity.Status);

            // An unknown status aborts the operation before anything is saved.
            if (statusRule is null)
                throw new global::System.ComponentModel.DataAnnotations.ValidationException($"Status '{dbEntity.Status}' does not exist.");

            // Example: a rule with Release 1 sets 1 on the row; a rule with Release 2 or null
            // leaves the value ApplyDomain wrote.
            if (statusRule.Release is int release && release != KeepVersionFlag)
                dbEntity.Release = release;

            if (statusRule.Block is int block && block != KeepVersionFlag)
                dbEntity.Block = block;
        }

        private static void ApplyDomain(ItemVersionDB dbEntity, ItemVersionDomain domain)
        {
            dbEntity.Description = domain.Description;
            dbEntity.DrawingNumber = BlankToNull(domain.DrawingNumber);
            dbEntity.StlItemCode = BlankToNull(domain.StlItemCode);
            dbEntity.RoutingId = BlankToNull(domain.RoutingId);
            dbEntity.Status = BlankToNull(domain.Status);
            // Booleans are stored as 1 for true and 0 for false.
            dbEntity.Release = domain.Release ? 1 : 0;
            dbEntity.Block = domain.Block ? 1 : 0;
        }

        /// <summary>
        /// Null, empty and whitespace-only input all become null; any other value is returned
        /// trimmed.
        /// </summary>
        private static string? BlankToNull(string? value) =>
            string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
