using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService : IInventoryTransactionsRepository
{
    /// <summary>
    /// Looks up the warehouse, refuses it when it is unknown or inactive, and — when stock is put
    /// into it — when it is locked. Otherwise it returns the trimmed code, whether bins are shown
    /// and whether the warehouse is BEAS-BIN-managed.
    /// </summary>
    private async Task<Resolution<ResolvedWarehouse>> ResolveWarehouseAsync(string warehouse, bool putsIn, CancellationToken ct)
    {
        // The lookup compares the code as passed, while the returned code is trimmed, so callers
        // get the stored form and not their own input.
        var row = await beasContext.Warehouses
            .AsNoTracking()
            .Where(w => w.WhsCode == warehouse)
            .Select(w => new { w.WhsCode, w.Inactive, w.BinActivated, w.BeasLocked })
            .FirstOrDefaultAsync(ct);

        if (row == null || IsYes(row.Inactive))
            return Resolution<ResolvedWarehouse>.Refused("INVENTORY_TRANSACTIONS.REFUSED_WAREHOUSE_NOT_FOUND", warehouse);

        // A null lock flag is treated as empty; the lock only matters when stock goes in, so
        // issuing out of a locked warehouse still resolves.
        if (putsIn && BeasLockedWarehouseFlags.Contains((row.BeasLocked ?? "").Trim()))
            return Resolution<ResolvedWarehouse>.Refused("INVENTORY_TRANSACTIONS.REFUSED_WAREHOUSE_LOCKED", warehouse);

        string whsCode = row.WhsCode.Trim();
        bool isBeasBinManaged = await IsBeasBinManagedAsync(whsCode, ct);

        // Bins are reported as shown only for warehouses that are not BEAS-BIN-managed, so the two
        // flags are never both true.
        return Resolution<ResolvedWarehouse>.Resolved(
            new ResolvedWarehouse(whsCode, !isBeasBinManaged && IsYes(row.BinActivated), isBeasBinManaged));
    }
}
