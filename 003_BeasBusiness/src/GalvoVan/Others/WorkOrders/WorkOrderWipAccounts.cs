/*
 * Resolves the work-in-process general ledger accounts for a work order and decides which of them
 * still carry a balance to clear. The GL method comes from the item or, when that is blank, from
 * the company setting. "C" reads the item group, "L" reads the item-warehouse row, and any other
 * value (default "W") reads the warehouse row. WorkOrderWipClear runs posted lines through the
 * engine's journal, keeps WIP accounts whose rounded amount is not zero, and compares the highest
 * variance entry before and after a posting to detect a new clearing entry.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Models.CompanyInfo;
using BeasBusiness.Models.Item.ItemGroup;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.Warehouse;
using Engine = BeasBusiness.Others.PostCalculation.Engine;

namespace BeasBusiness.Others.WorkOrders;

internal static class WorkOrderWipAccounts
{
    public static async Task<(string? Account, string? VarianceAccount)> ResolveAsync(
        BeasDbContext beasContext, string? itemCode, string? warehouseCode, string? itemGlMethod, short? itemGroupCode, CancellationToken ct)
    {
        // A blank item method falls back to the first company row's setting. If there is no row,
        // or its setting is null, "W" applies below.
        string? method = string.IsNullOrWhiteSpace(itemGlMethod)
            ? await beasContext.CompanyInfo.AsNoTracking().Select(c => c.SetGlAccountsBy).FirstOrDefaultAsync(ct) : itemGlMethod;
        (string? Account, string? VarianceAccount) accounts = default;
        switch ((method ?? "W").Trim().ToUpperInvariant())
        {
            case "C":
                // Without a group code the tuple stays default, so both accounts come back null.
                if (itemGroupCode is null) { break; }
                accounts = await beasContext.ItemGroups.AsNoTracking().Where(g => g.GroupCode == itemGroupCode)
                        .Select(g => ValueTuple.Create(g.WipAccount, g.WipVarianceAccount)).FirstOrDefaultAsync(ct);
                break;
            case "L":
                accounts = itemCode is null || warehouseCode is null ? default
                    : await beasContext.ItemWarehouses.AsNoTracking()
                        .Where(w => w.ItemCode == itemCode && w.WhsCode == warehouseCode)
                        .Select(w => ValueTuple.Create(w.WipAccount, w.WipVarianceAccount)).FirstOrDefaultAsync(ct);
                break;
            default:
                if (warehouseCode is null) { break; }
                accounts = await beasContext.Warehouses.AsNoTracking().Where(w => w.WhsCode == warehouseCode)
                        .Select(w => ValueTuple.Create(w.WipAccount, w.WipVarianceAccount)).FirstOrDefaultAsync(ct);
                break;
        }
        // Trimming happens once here for every branch. A missing row or key yields (null, null).
        return (accounts.Account?.Trim(), accounts.VarianceAccount?.Trim());
    }

    public static async Task<string?> ResolveItemAccountAsync(
        BeasDbContext beasContext, string? itemCode, string? warehouseCode, string? itemGlMethod, CancellationToken ct)
    {
        string? method = string.IsNullOrWhiteSpace(itemGlMethod)
            ? await beasContext.CompanyInfo.AsNoTracking().Select(c => c.SetGlAccountsBy).FirstOrDefaultAsync(ct) : itemGlMethod;
        // Unlike ResolveAsync, method "C" gives no item-level increase account here. The "L" and
        // warehouse lookups run only when their keys are present; otherwise the result is null
        // without a query.
        string? account = (method ?? "W").Trim().ToUpperInvariant() switch
        {
            "C" => null,
            "L" when itemCode is not null && warehouseCode is not null =>
                await beasContext.ItemWarehouses.AsNoTracking()
                    .Where(w => w.ItemCode == itemCode && w.WhsCode == warehouseCode).Select(w => w.IncreaseAccount).FirstOrDefaultAsync(ct),
            "L" => null,
            _ when warehouseCode is not null =>
                await beasContext.Warehouses.AsNoTracking().Where(w => w.WhsCode == warehouseCode).Select(w => w.IncreaseAccount).FirstOrDefaultAsync(ct),
            _ => null
        };
        return account?.Trim();
    }
}

internal static class WorkOrderWipClear
{
    public const string BalancingVariable = "mw_wiaausgleich";

    public static bool IsPerpetualInventory(string? contInvnt)
        => ContinuousInventory.IsExactlyYes(contInvnt);
    public const string BalancingOff = "N";

    public const string AccountScriptVariable = "wipdiffscript";

    public const string VarianceReceiptType = "V";

    private const string JournalEntryTable = "JDT1";

    /// <summary>
    /// A null setting counts as off. Any other value is off only when, after trimming, it equals
    /// "N", so an empty string is not off.
    /// </summary>
    public static bool IsBalancingOff(string? setting) => (setting?.Trim() ?? BalancingOff) == BalancingOff;

    /// <summary>
    /// Rounding is away from zero at amountDecimals. With 2 decimals, 0.004 rounds to 0 and is
    /// skipped, while 0.005 becomes 0.01 and is kept.
    /// </summary>
    public static IReadOnlyList<Engine.GalsalorAccount> AccountsToClear(IEnumerable<Engine.GalsalorJournalLine> lines, int amountDecimals)
        => [.. Engine.GalsalorEngine.Journal(lines, null).Accounts.Where(a =>
            a.Wip && Math.Round(a.Amount, amountDecimals, MidpointRounding.AwayFromZero) != 0)];

    /// <summary>
    /// Only JDT1 lines with receipt type "V" count. Max over no matching lines returns null.
    /// </summary>
    public static int? LatestClearingEntry(IEnumerable<Engine.GalsalorJournalLine> lines)
        => lines.Where(l => l.Table == JournalEntryTable && (l.ReceiptType ?? "").Trim() == VarianceReceiptType)
            .Select(l => (int?)l.TransId).Max();

    public static int? NewClearingEntry(IEnumerable<Engine.GalsalorJournalLine> before, IEnumerable<Engine.GalsalorJournalLine> after)
    {
        int? previous = LatestClearingEntry(before);
        int? created = LatestClearingEntry(after);
        // With a previous entry of 120 and 125 afterwards, the result is 125. With no earlier
        // entry, previous counts as 0. If after has no entry, created is null, the comparison is
        // false, and the result is null.
        return created > (previous ?? 0) ? created : null;
    }
}
