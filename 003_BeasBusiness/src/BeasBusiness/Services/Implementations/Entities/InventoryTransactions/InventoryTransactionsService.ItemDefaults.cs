/*
 * Builds the default values for an item on an inventory transaction. It resolves the given code to
 * its stored form, then reads the item's units, warehouse, version, batch and serial flags and
 * dimensions in one projected query. It also checks whether any versions exist for the item and
 * attaches pricing resolved from the procurement and valuation methods.
 */
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService : IInventoryTransactionsRepository
{
    public async Task<InventoryTransactionItemDefaultsDto> GetItemDefaultsAsync(
        string itemCode, CancellationToken ct = default, bool takesOut = false)
    {
        // Null becomes an empty string and surrounding whitespace is removed. If nothing matches,
        // the trimmed input, not the raw one, goes into the not-found error.
        var trimmed = (itemCode ?? "").Trim();
        var canonicalCode = await CanonicalItemCodeAsync(trimmed, ct);
        if (canonicalCode is null)
            throw new EntityNotFoundException("ITEM", new object[] { trimmed });

        // The untracked projection reads only the needed columns. The "Y" flags become booleans,
        // so any other stored value counts as not managed.
        var info = await beasContext.Items
            .AsNoTracking()
            .Where(i => i.ItemCode == canonicalCode)
            .Select(i => new
            {
                i.ItemCode,
                i.ItemName,
                InventoryUoM = i.InventoryUoMCode,
                i.DefaultWarehouse,
                i.IVersionCode,
                ManageBatchNumbers = i.ManageBatchNumbers == "Y",
                ManageSerialNumbers = i.ManageSerialNumbers == "Y",
                ConsumptionUoM = i.ProductionUoM,
                UoMGroupEntry = i.UoMGroupEntry,
                Length = i.PurchaseLength,
                Width = i.PurchaseWidth,
                Height = i.PurchaseHeight,
                Density = i.SpecificGravity,
                ProcurementMethod = i.ProcurementMethod,
                ValuationMethod = i.ValuationMethod,
            })
            .FirstOrDefaultAsync(ct);

        // Covers a code that resolved but whose item row is not returned by this query.
        if (info is null) throw new EntityNotFoundException("ITEM", new object[] { canonicalCode });

        var defaults = new InventoryTransactionItemDefaultsDto
        {
            ItemCode = info.ItemCode,
            ItemName = info.ItemName,
            InventoryUoM = info.InventoryUoM,
            DefaultWarehouse = info.DefaultWarehouse,
            DefaultVersion = info.IVersionCode,
            VersionManaged = await beasContext.ItemVersions
                .AsNoTracking()
                .AnyAsync(v => v.ItemCode == canonicalCode, ct),
            BatchManaged = info.ManageBatchNumbers,
            SerialManaged = info.ManageSerialNumbers,
            ConsumptionUoM = info.ConsumptionUoM,
            UoMGroupEntry = info.UoMGroupEntry,
            Length = info.Length,
            Width = info.Width,
            Height = info.Height,
            Density = info.Density,
        };
        defaults.Pricing = await ResolvePricingAsync(info.ProcurementMethod, ct, info.ValuationMethod, takesOut);
        // The consumption unit is kept, trimmed, only when it is non-blank and differs from the
        // inventory unit ignoring case. For example, "KG " against "kg" trims to "KG", matches,
        // and becomes null, while "G" stays "G".
        defaults.ConsumptionUoM = defaults.ConsumptionUoM?.Trim() is { Length: > 0 } cu
            && !string.Equals(cu, defaults.InventoryUoM?.Trim(), StringComparison.OrdinalIgnoreCase)
                ? cu
                : null;
        return defaults;
    }
}
