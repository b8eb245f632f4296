using BeasBusiness.Models.Item;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Reservations;

/// <summary>
/// Helpers the stock-position queries of this partial class call: the raw SQL runner, the quoting
/// of values put into that SQL, and the item and warehouse flags that pick the query.
/// </summary>
public partial class ReservationsService
{
    private const string OitmBatchFlag = nameof(ItemDB.ManageBatchNumbers);
    private const string OitmSerialFlag = nameof(ItemDB.ManageSerialNumbers);

    private async Task<List<T>> SqlQueryAsync<T>(CancellationToken ct, string sql)
        => await beasContext.Database.SqlQueryRaw<T>(sql).ToListAsync(ct);

    /// <summary>A value for a '…' literal: single quotes are doubled.</summary>
    internal static string Esc(string? value) => (value ?? "").Replace("'", "''");

    /// <summary>The values as a list of '…' literals for IN (…); an empty list gives NULL, which matches nothing.</summary>
    internal static string Esc(IEnumerable<string> values)
    {
        var literals = values.Select(v => $"'{Esc(v)}'").ToList();
        return literals.Count == 0 ? "NULL" : string.Join(", ", literals);
    }

    /// <summary>True when the item's OITM flag (ManBtchNum / ManSerNum) is "Y".</summary>
    private bool HasUdf(string itemCode, string oitmFlag)
        => beasContext.Items.AsNoTracking()
            .Any(i => i.ItemCode == itemCode && EF.Property<string?>(i, oitmFlag) == YesFlag);

    /// <summary>
    /// True when the warehouse has Beas bins: its Beas bin type is set and is not "0".
    /// </summary>
    private Task<bool> IsBeasBinFieldEnabledAsync(string itemCode, string warehouseCode, CancellationToken ct)
        => beasContext.BeasWarehouses.AsNoTracking()
            .AnyAsync(b => b.WhsCode == warehouseCode && (b.BinType ?? NoBeasBinType) != NoBeasBinType && (b.BinType ?? "") != "", ct);
}
