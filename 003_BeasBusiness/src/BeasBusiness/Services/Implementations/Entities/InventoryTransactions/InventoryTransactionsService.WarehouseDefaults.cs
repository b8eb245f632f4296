/*
 * Looks up a warehouse's inventory-transaction defaults and works out a system batch expiry date
 * for an item. The warehouse method reads the warehouse row and its default bin code, checks the
 * Beas bin-management flag, and merges these into one DTO. The expiry method reads the item's
 * shelf life and expiration definition, passes them to BatchExpiryRule.ForItem, and reports either
 * the shelf-life days or the rule code behind the result. Both methods query beasContext without
 * change tracking.
 */
using BeasBusiness.Models.ExpirationDefinition;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService : IInventoryTransactionsRepository
{
    public async Task<InventoryTransactionWarehouseDefaultsDto> GetWarehouseDefaultsAsync(
        string warehouseCode,
        CancellationToken ct)
    {
        // A null code becomes empty, and padding is trimmed so it does not block the match.
        var code = (warehouseCode ?? "").Trim();

        // An unknown code throws EntityNotFoundException instead of returning null.
        var warehouse = await beasContext.Warehouses
            .AsNoTracking()
            .Where(w => w.WhsCode == code)
            .Select(w => new
            {
                w.WhsCode,
                w.BinActivated,
                w.DefaultBinAbsEntry
            })
            .FirstOrDefaultAsync(ct)
            ?? throw new EntityNotFoundException("WAREHOUSE", code);

        // The bin query runs only when a default bin entry is set, and it yields null if no bin
        // row matches.
        var defaultBinCode = warehouse.DefaultBinAbsEntry is null
            ? null
            : await beasContext.BinLocations
                .AsNoTracking()
                .Where(b => b.AbsEntry == warehouse.DefaultBinAbsEntry)
                .Select(b => b.BinCode)
                .FirstOrDefaultAsync(ct);

        var isBeasBinManaged = await IsBeasBinManagedAsync(code, ct);

        // Under Beas bin management the default bin code is withheld, and BinManaged is true if
        // either check holds.
        return new InventoryTransactionWarehouseDefaultsDto
        {
            WarehouseCode = warehouse.WhsCode,
            BinManaged = isBeasBinManaged || IsYes(warehouse.BinActivated),
            BeasBinManaged = isBeasBinManaged,
            DefaultBinCode = isBeasBinManaged ? null : defaultBinCode
        };
    }

    private async Task<(DateTime? ExpiryDate, int? ShelfLifeDays, string? RuleCode)> ResolveSystemBatchExpiryDateAsync(
        string? itemCode,
        DateTime date,
        CancellationToken ct)
    {
        var item = await beasContext.Items
            .AsNoTracking()
            .Where(i => i.ItemCode == itemCode)
            .Select(i => new
            {
                i.ShelfLife,
                RuleCode = i.ExpirationDefinitionCode,
                Definition = i.ExpirationDefinition == null
                    ? null
                    : new ExpirationDefinitionTerms(
                        i.ExpirationDefinition.Days,
                        i.ExpirationDefinition.Months,
                        i.ExpirationDefinition.Years,
                        i.ExpirationDefinition.EndOfTheMonth)
            })
            .FirstOrDefaultAsync(ct);

        // An unknown item yields three nulls.
        if (item is null)
            return (null, null, null);

        var resolved = BatchExpiryRule.ForItem(
            date,
            item.ShelfLife,
            item.Definition);

        if (resolved is null)
            return (null, null, null);

        // Shelf life is truncated, so 30.9 gives 30 and 0.5 gives 0, which falls back to the rule
        // code.
        var shelfLifeDays = (int)Math.Truncate(item.ShelfLife ?? 0m);

        return shelfLifeDays > 0
            ? (resolved, shelfLifeDays, null)
            : (resolved, null, EmptyToNull(item.RuleCode));
    }
}
