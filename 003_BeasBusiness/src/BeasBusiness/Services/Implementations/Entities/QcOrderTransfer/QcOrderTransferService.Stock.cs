using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer;

/// <summary>
/// The stock reads of the QC order transfer: what the order's documents moved (their lines carry
/// the order's DocEntry in U_beas_basedocentry and QC / QB in U_beas_basetype), per batch or
/// serial number through the inventory transaction log (OITL/ITL1), and the stock on hand.
/// </summary>
public partial class QcOrderTransferService : IQcOrderTransferRepository
{
    /// <summary>SAP B1 object types of the documents that move the order's stock.</summary>
    private const int StockTransferObjectType = 67;
    private const int PurchaseReturnObjectType = 21;

    private IQueryable<BaseTypeQuantity> StockTransferTotals(int docEntry) =>
        beasContext.StockTransferLines.AsNoTracking()
            .Where(l => l.BeasBaseDocEntry == docEntry && QcBaseTypes.Contains(l.BeasBaseType))
            .Select(l => new BaseTypeQuantity(l.BeasBaseType, l.Quantity ?? 0));

    private IQueryable<BaseTypeQuantity> GoodsIssueTotals(int docEntry) =>
        beasContext.GoodsIssueLines.AsNoTracking()
            .Where(l => l.BeasBaseDocEntry == docEntry && QcBaseTypes.Contains(l.BeasBaseType))
            .Select(l => new BaseTypeQuantity(l.BeasBaseType, l.Quantity ?? 0));

    private IQueryable<BaseTypeQuantity> PurchaseReturnTotals(int docEntry) =>
        beasContext.PurchaseReturnLines.AsNoTracking()
            .Where(l => l.BeasBaseDocEntry == docEntry && QcBaseTypes.Contains(l.BeasBaseType))
            .Select(l => new BaseTypeQuantity(l.BeasBaseType, l.Quantity ?? 0));

    /// <summary>The QC lines of every stock-moving document posted for the order.</summary>
    private async Task<List<PostedLineKey>> PostedLineKeysAsync(int docEntry)
    {
        var transfers = await beasContext.StockTransferLines.AsNoTracking()
            .Where(l => l.BeasBaseDocEntry == docEntry && QcBaseTypes.Contains(l.BeasBaseType))
            .Select(l => new { l.DocEntry, l.LineNum, l.BeasBaseType }).ToListAsync();
        var issues = await beasContext.GoodsIssueLines.AsNoTracking()
            .Where(l => l.BeasBaseDocEntry == docEntry && QcBaseTypes.Contains(l.BeasBaseType))
            .Select(l => new { l.DocEntry, l.LineNum, l.BeasBaseType }).ToListAsync();
        var returns = await beasContext.PurchaseReturnLines.AsNoTracking()
            .Where(l => l.BeasBaseDocEntry == docEntry && QcBaseTypes.Contains(l.BeasBaseType))
            .Select(l => new { l.DocEntry, l.LineNum, l.BeasBaseType }).ToListAsync();
        return transfers.Select(l => new PostedLineKey(StockTransferObjectType, l.DocEntry, l.LineNum, l.BeasBaseType!))
            .Concat(issues.Select(l => new PostedLineKey(GoodsIssueObjectType, l.DocEntry, l.LineNum, l.BeasBaseType!)))
            .Concat(returns.Select(l => new PostedLineKey(PurchaseReturnObjectType, l.DocEntry, l.LineNum, l.BeasBaseType!)))
            .ToList();
    }

    /// <summary>The numbered log rows (OITL/ITL1) of the given document lines.</summary>
    private async Task<List<(int ObjectType, int DocEntry, int DocLine, string? ItemCode, int SysNumber, decimal Quantity)>> LoggedMovementsAsync(
        IReadOnlyCollection<PostedLineKey> keys, string? itemCode)
    {
        if (keys.Count == 0)
            return [];
        var objectTypes = keys.Select(k => k.ObjectType).Distinct().ToList();
        var docEntries = keys.Select(k => k.DocEntry).Distinct().ToList();
        var rows = await (from log in beasContext.InventoryTransactionLogs.AsNoTracking()
                          join line in beasContext.InventoryTransactionLogLines.AsNoTracking() on log.LogEntry equals line.LogEntry
                          where objectTypes.Contains(log.DocType) && docEntries.Contains(log.DocEntry)
                                && (itemCode == null || log.ItemCode == itemCode)
                                && line.SysNumber != null
                          select new { log.DocType, log.DocEntry, log.DocLine, log.ItemCode, line.SysNumber, line.Quantity })
            .ToListAsync();
        // The two filters above may combine a type with another type's entry; only the
        // documents of the keys stay.
        var documents = keys.Select(k => (k.ObjectType, k.DocEntry)).ToHashSet();
        return rows.Where(r => documents.Contains((r.DocType, r.DocEntry)))
            .Select(r => (r.DocType, r.DocEntry, r.DocLine, r.ItemCode?.TrimEnd(), r.SysNumber!.Value, r.Quantity ?? 0))
            .ToList();
    }

    /// <summary>
    /// Good and rejected quantity the order's documents took out of stock, per system number of
    /// the item (the outbound, negative log rows).
    /// </summary>
    private async Task<Dictionary<int, (decimal Good, decimal Rejected)>> MovedPerSysNumberAsync(int docEntry, string itemCode)
    {
        var keys = await PostedLineKeysAsync(docEntry);
        var outbound = (await LoggedMovementsAsync(keys, itemCode))
            .Where(m => m.Quantity < 0)
            .Select(m => new OutboundMovement(m.ObjectType, m.DocEntry, m.DocLine, m.SysNumber, -m.Quantity));
        return AggregateMoved(keys, outbound);
    }

    /// <summary>
    /// Stock on hand per line's number and source warehouse: the batch (OBTQ) or serial (OSRQ)
    /// quantity for numbered lines, the item's warehouse stock (OITW) for lines without a number.
    /// </summary>
    private async Task<Dictionary<(int? SysNumber, string FromWarehouse), decimal>> OnHandAsync(
        string itemCode, LineItem item, List<QcOrderTransferLineDto> lines)
    {
        var result = new Dictionary<(int? SysNumber, string FromWarehouse), decimal>();
        var warehouses = lines.Select(l => l.FromWarehouse).Distinct().ToList();
        var sysNumbers = lines.Where(l => l.SysNumber.HasValue).Select(l => l.SysNumber!.Value).Distinct().ToList();

        if (sysNumbers.Count > 0)
        {
            var numbered = item.SerialManaged
                ? await beasContext.SerialNumberWarehouses.AsNoTracking()
                    .Where(q => q.ItemCode == itemCode && sysNumbers.Contains(q.SysNumber) && warehouses.Contains(q.WhsCode!))
                    .Select(q => new { q.SysNumber, q.WhsCode, q.Quantity }).ToListAsync()
                : await beasContext.BatchNumberWarehouses.AsNoTracking()
                    .Where(q => q.ItemCode == itemCode && sysNumbers.Contains(q.SysNumber) && warehouses.Contains(q.WhsCode!))
                    .Select(q => new { q.SysNumber, q.WhsCode, q.Quantity }).ToListAsync();
            foreach (var g in numbered.GroupBy(q => ((int?)q.SysNumber, (q.WhsCode ?? "").TrimEnd())))
                result[g.Key] = g.Sum(q => q.Quantity ?? 0);
        }

        if (lines.Any(l => !l.SysNumber.HasValue))
        {
            var stock = await beasContext.ItemWarehouses.AsNoTracking()
                .Where(w => w.ItemCode == itemCode && warehouses.Contains(w.WhsCode))
                .Select(w => new { w.WhsCode, w.OnHand }).ToListAsync();
            foreach (var g in stock.GroupBy(w => w.WhsCode.TrimEnd()))
                result[(null, g.Key)] = g.Sum(w => w.OnHand ?? 0);
        }
        return result;
    }

    /// <summary>The batch / serial numbers each existing document of the order moved.</summary>
    private async Task<Dictionary<ExistingDocumentKey, string>> NumbersPerDocumentAsync(int docEntry)
    {
        var keys = await PostedLineKeysAsync(docEntry);
        var logged = await LoggedMovementsAsync(keys, null);
        var movements = logged
            .Select(m => new NumberedMovement(m.ObjectType, m.DocEntry, m.DocLine, m.ItemCode, m.SysNumber))
            .ToList();

        var itemCodes = movements.Select(m => m.ItemCode).Where(c => c != null).Distinct().ToList();
        var sysNumbers = movements.Select(m => m.SysNumber).Distinct().ToList();
        var distNumbers = new Dictionary<(string ItemCode, int SysNumber), string>();
        if (movements.Count > 0)
        {
            var batches = await beasContext.BatchNumbers.AsNoTracking()
                .Where(b => itemCodes.Contains(b.ItemCode) && b.SysNumber != null && sysNumbers.Contains(b.SysNumber.Value))
                .Select(b => new { b.ItemCode, b.SysNumber, b.DistNumber }).ToListAsync();
            var serials = await beasContext.SerialNumbers.AsNoTracking()
                .Where(s => itemCodes.Contains(s.ItemCode) && s.SysNumber != null && sysNumbers.Contains(s.SysNumber.Value))
                .Select(s => new { s.ItemCode, s.SysNumber, s.DistNumber }).ToListAsync();
            foreach (var n in batches.Concat(serials))
                distNumbers.TryAdd(((n.ItemCode ?? "").TrimEnd(), n.SysNumber!.Value), (n.DistNumber ?? "").TrimEnd());
        }
        return NumbersPerDocument(keys, movements, distNumbers);
    }
}
