/*
 * Checks one receipt line against master data, then settles its batch or serial identity.
 * ResolveItemAsync runs its checks in a fixed order and stops at the first failure with a message
 * key and argument; otherwise it returns a ResolvedItem that carries the item's batch and serial
 * flags. ResolveReceivedBatchAsync takes that ResolvedItem, so it can only run after the item has
 * resolved. It uses the flags to decide whether a number is needed and whether it may be received.
 */
using BeasBusiness.Models.CostCenter;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService : IInventoryTransactionsRepository
{
    /// <summary>Parses and checks one lines[] element against the masters — the item
    /// code is normalised with its stored casing, the item is fetched once in the same
    /// round-trip, and a wrong master or a malformed value comes back as a Refused
    /// with its message key instead of an exception.</summary>
    private async Task<Resolution<ResolvedItem>> ResolveItemAsync(LineInput input, CancellationToken ct)
    {
        string requestedCode = (input.ItemCode ?? "").Trim();
        // When CanonicalItemCodeAsync yields null, the trimmed code is kept as given, so the
        // not-found refusal below reports the caller's own code.
        string itemCode = await CanonicalItemCodeAsync(requestedCode, ct) ?? requestedCode;
        string? version = EmptyToNull(input.Version);
        string? description = EmptyToNull(input.ItemDescription);

        // Zero and negative quantities are refused. The format prints up to six decimals without
        // trailing zeros, so -2.50 appears as "-2.5" and 0 as "0".
        if (input.Quantity <= 0)
            return Resolution<ResolvedItem>.Refused("INVENTORY_TRANSACTIONS.REFUSED_QUANTITY",
                input.Quantity.ToString("0.######"));
        if (description != null && description.Length > DescriptionMaxLength)
            return Resolution<ResolvedItem>.Refused("INVENTORY_TRANSACTIONS.REFUSED_DESCRIPTION_TOO_LONG",
                DescriptionMaxLength.ToString());

        string? projectCode = EmptyToNull(input.ProjectCode);
        // Existence alone is not enough: the project must be among those bookable on today's date.
        // A project that exists but is not bookable today is reported as not found.
        if (projectCode != null && !await BookableProjects(DateTime.Today).AnyAsync(p => p.Code == projectCode, ct))
            return Resolution<ResolvedItem>.Refused("INVENTORY_TRANSACTIONS.REFUSED_PROJECT_NOT_FOUND", projectCode);

        string? costCenter = EmptyToNull(input.CostCenter);
        if (costCenter != null && !await BookableCostCenters().AnyAsync(c => c.Code == costCenter, ct))
            return Resolution<ResolvedItem>.Refused("INVENTORY_TRANSACTIONS.REFUSED_COST_CENTER_NOT_FOUND", costCenter);

        // Only the four flag and warehouse columns are read, without change tracking, because the
        // row is only inspected.
        var row = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == itemCode)
            .Select(i => new
            {
                i.InventoryItem,
                i.ManageBatchNumbers,
                i.ManageSerialNumbers,
                i.DefaultWarehouse
            })
            .FirstOrDefaultAsync(ct);

        if (row == null)
            return Resolution<ResolvedItem>.Refused("INVENTORY_TRANSACTIONS.REFUSED_ITEM_NOT_FOUND", itemCode);

        if (!IsYes(row.InventoryItem))
            return Resolution<ResolvedItem>.Refused("INVENTORY_TRANSACTIONS.REFUSED_NOT_STOCK_ITEM", itemCode);

        // A missing version skips the check. A supplied version must exist for this exact item
        // code, not merely somewhere in the version table.
        if (version != null)
        {
            bool belongs = await beasContext.ItemVersions.AsNoTracking()
                .AnyAsync(v => v.ItemCode == itemCode && v.Version == version, ct);
            if (!belongs)
                return Resolution<ResolvedItem>.Refused("INVENTORY_TRANSACTIONS.REFUSED_VERSION_NOT_FOUND", version);
        }

        return Resolution<ResolvedItem>.Resolved(new ResolvedItem(
            itemCode,
            description,
            version,
            input.Quantity,
            IsYes(row.ManageBatchNumbers),
            IsYes(row.ManageSerialNumbers),
            EmptyToNull(row.DefaultWarehouse),
            projectCode,
            costCenter));
    }

    /// <summary>Resolves the batch/serial identity against the item's flags: a
    /// managed item needs one, an unmanaged one gets None, and a serial arrives
    /// only with quantity 1 and is refused when that serial is already in stock.</summary>
    private async Task<Resolution<ResolvedBatch>> ResolveReceivedBatchAsync(
        ResolvedItem item, string? requested, CancellationToken ct)
    {
        // An item with neither flag set ignores any requested number.
        if (!item.BatchManaged && !item.SerialManaged) return Resolution<ResolvedBatch>.Resolved(ResolvedBatch.None);

        // When both flags are set the BATCH key is used, but the serial checks further down still
        // apply because they test SerialManaged directly.
        string kind = item.BatchManaged ? "BATCH" : "SERIAL";
        string? batchNumber = EmptyToNull(requested);
        if (batchNumber == null)
            return Resolution<ResolvedBatch>.Refused(
                $"INVENTORY_TRANSACTIONS.REFUSED_{kind}_REQUIRED", item.ItemCode);
        if (batchNumber.Length > BatchNumberMaxLength)
            return Resolution<ResolvedBatch>.Refused(
                "INVENTORY_TRANSACTIONS.REFUSED_BATCH_TOO_LONG", BatchNumberMaxLength.ToString());

        // The check runs after the length check, so an over-long serial on quantity 2 gets the
        // length refusal first. Decimal 1.0 equals 1m and passes.
        if (item.SerialManaged && item.Quantity != 1m)
            return Resolution<ResolvedBatch>.Refused("INVENTORY_TRANSACTIONS.REFUSED_SERIAL_QUANTITY", batchNumber);

        var existing = await FindExistingBatchAsync(item, batchNumber, ct);
        // Zero marks a number with no existing record, which skips the stock check below and is
        // passed on to ResolvedBatch.For.
        int sysNumber = existing?.SysNumber ?? 0;

        if (item.SerialManaged && sysNumber > 0)
        {
            // A known serial is refused only while some warehouse row still holds a positive
            // quantity. A serial whose stock has all left may be received again.
            bool inStock = await beasContext.SerialNumberWarehouses.AsNoTracking()
                .AnyAsync(s => s.ItemCode == item.ItemCode && s.SysNumber == sysNumber && s.Quantity > 0, ct);
            if (inStock)
                return Resolution<ResolvedBatch>.Refused("INVENTORY_TRANSACTIONS.REFUSED_SERIAL_IN_STOCK", batchNumber);
        }

        return Resolution<ResolvedBatch>.Resolved(ResolvedBatch.For(item, batchNumber, sysNumber));
    }
}
