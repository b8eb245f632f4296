/*
 * Lists the batches linked to a QC order and changes their status in SAP. GetAsync reads the order
 * and gathers the batches that its source document line moved, according to the inventory
 * transaction log. For order types C and U it also appends the base order as a reference option
 * with no AbsEntry, then stamps every option with the item's inventory unit. The status methods
 * treat that list as the allowed set and patch each batch through the Service Layer in turn. They
 * collect per-batch HTTP failures instead of stopping, and return a freshly re-read list. Batch
 * get and update run the same membership check before handing off to the batches repository.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcOrder;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderBatchOption;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderBatchOptions;

public partial class QcOrderBatchOptionsService : IQcOrderBatchOptionsRepository
{
    private readonly BeasDbContext beasContext;
    private readonly ISapServiceLayerClient sapClient;
    private readonly IBatchesRepository batchesService;

    public QcOrderBatchOptionsService(
        BeasDbContext beasContext,
        ISapServiceLayerClient sapClient,
        IBatchesRepository batchesService)
    {
        this.beasContext = beasContext;
        this.sapClient = sapClient;
        this.batchesService = batchesService;
    }

    public async Task<List<QcOrderBatchOptionDto>> GetAsync(int docEntry)
    {
        var order = await beasContext.QcOrders.AsNoTracking()
            .Where(o => o.DocEntry == docEntry)
            .Select(o => new { o.Type, o.BaseType, o.BaseDocEntry, o.BaseLineNumber, o.BaseOrder, o.OriginalWarehouse, o.ItemCode })
            .FirstOrDefaultAsync();
        // An unknown docEntry yields an empty list rather than an error, so every caller treats it
        // as an order with no batches.
        if (order == null) return new List<QcOrderBatchOptionDto>();

        var options = await GetDocumentBatches(
            order.BaseType, order.BaseDocEntry, order.BaseLineNumber, order.OriginalWarehouse);

        var orderType = (order.Type ?? "").Trim();
        var baseOrder = (order.BaseOrder ?? "").Trim();
        // The appended reference option has quantity 0 and no AbsEntry, so it cannot be patched
        // directly; ReleaseAllAsync resolves such entries by name.
        if (Array.Exists(OriginReferenceTypes, t => t == orderType) && baseOrder != "")
        {
            options.Add(new QcOrderBatchOptionDto { DistNumber = baseOrder, Quantity = 0 });
        }

        var itemCode = order.ItemCode.TrimEnd();
        var uom = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == itemCode)
            .Select(i => i.InventoryUoMCode)
            .FirstOrDefaultAsync();
        // When the item is not found, uom is null and every option carries a null Uom.
        var baseUom = uom?.Trim();
        foreach (var option in options)
            option.Uom = baseUom;

        return options;
    }

    public async Task<QcOrderBatchStatusResultDto> SetBlockedAsync(int docEntry, IReadOnlyCollection<string> distNumbers, bool blocked)
    {
        // Entries are trimmed, blanks are dropped and duplicates collapse; matching is ordinal, so
        // "b1" does not match "B1".
        var wanted = distNumbers.Select(d => d.Trim()).Where(d => d != "").ToHashSet(StringComparer.Ordinal);
        if (wanted.Count == 0) throw new ValidationException("Select at least one batch.");

        // Only batches of this order's sources can be (un)blocked from here
        var available = await GetAsync(docEntry);
        // Reference options have no AbsEntry and are excluded here, so requesting one by name
        // reports it as unknown.
        var targets = available.Where(b => b.AbsEntry.HasValue && wanted.Contains(b.DistNumber)).ToList();
        var unknown = wanted.Except(targets.Select(t => t.DistNumber)).ToList();
        // Any unmatched number aborts before any patch is sent, so bad input changes nothing in
        // SAP.
        if (unknown.Count > 0)
            throw new KeyNotFoundException($"Batch(es) {string.Join(", ", unknown)} do not belong to QC order {docEntry}.");

        var status = QcOrderBatchMapper.ToSapStatus(blocked ? "locked" : "released");
        var failed = new List<QcOrderBatchFailureDto>();
        foreach (var target in targets)
        {
            // Only HttpRequestException is collected; any other exception escapes the loop after
            // earlier patches have already been applied.
            try
            {
                await sapClient.PatchAsync($"BatchNumberDetails({target.AbsEntry})",
                    new { BatchStatus = status });
            }
            catch (HttpRequestException ex)
            {
                failed.Add(new QcOrderBatchFailureDto { DistNumber = target.DistNumber, Error = ex.Message });
            }
        }

        // ChangedCount is targets minus failures; for example 3 targets with 1 failure gives 2.
        // The list is re-read after patching, so it shows the new statuses.
        return new QcOrderBatchStatusResultDto
        {
            ChangedCount = targets.Count - failed.Count,
            Failed = failed,
            Batches = await GetAsync(docEntry)
        };
    }

    public async Task<QcOrderBatchStatusResultDto> ReleaseAllAsync(int docEntry)
    {
        // Only the locked/not-released batches are touched; already-released ones are skipped
        var batches = await GetAsync(docEntry);
        var order = await beasContext.QcOrders.AsNoTracking()
            .Where(o => o.DocEntry == docEntry)
            .Select(o => new { o.ChargeId, o.ItemCode })
            .FirstOrDefaultAsync();
        // Reference options, which have no AbsEntry, are collected by name so they can be resolved
        // against the batch master below.
        var referenced = batches.Where(b => !b.AbsEntry.HasValue).Select(b => b.DistNumber).ToList();
        // A ChargeId of the form "B:" plus a name adds that name; for example "B: X1 " becomes
        // "X1".
        if (order != null && order.ChargeId.StartsWith("B:", StringComparison.Ordinal))
            referenced.Add(order.ChargeId[2..].Trim());

        if (order != null && referenced.Count > 0)
        {
            var itemCode = order.ItemCode.TrimEnd();
            // The lookup is limited to the order's item, and a name that matches no batch is
            // silently skipped.
            var orderBatch = await beasContext.BatchNumbers.AsNoTracking()
                .Where(b => b.ItemCode == itemCode && referenced.Contains(b.DistNumber ?? ""))
                .Select(b => new { b.AbsEntry, DistNumber = b.DistNumber ?? "", b.Status })
                .ToListAsync();
            // The added rows may repeat batches already listed from the log. A null status,
            // meaning an unrecognised code, also counts as not released in the filter below, so
            // such batches get patched too.
            batches.AddRange(orderBatch.Select(b => new QcOrderBatchOptionDto
            {
                DistNumber = b.DistNumber,
                AbsEntry = b.AbsEntry,
                Status = ToStatusCode(b.Status)
            }));
        }

        // Duplicate options collapse to the distinct batch
        var blocked = batches.Where(b => b.AbsEntry.HasValue && b.Status != "released")
            .GroupBy(b => b.AbsEntry)
            .Select(g => g.First())
            .ToList();

        var status = QcOrderBatchMapper.ToSapStatus("released");
        var failed = new List<QcOrderBatchFailureDto>();
        foreach (var option in blocked)
        {
            try
            {
                await sapClient.PatchAsync($"BatchNumberDetails({option.AbsEntry})",
                    new { BatchStatus = status });
            }
            catch (HttpRequestException ex)
            {
                failed.Add(new QcOrderBatchFailureDto { DistNumber = option.DistNumber, Error = ex.Message });
            }
        }

        // Same counting and re-read as in SetBlockedAsync; only batches that were not already
        // released count toward ChangedCount.
        return new QcOrderBatchStatusResultDto
        {
            ChangedCount = blocked.Count - failed.Count,
            Failed = failed,
            Batches = await GetAsync(docEntry)
        };
    }

    public async Task<QcOrderBatchDto> GetBatchAsync(int docEntry, int absEntry)
    {
        // The membership check runs first, so a batch outside the order fails before the
        // repository is queried; a null result also becomes KeyNotFoundException.
        await EnsureBatchOfOrderAsync(docEntry, absEntry);
        return await batchesService.GetByKeyAsync(absEntry)
            ?? throw new KeyNotFoundException($"Batch {absEntry} does not belong to QC order {docEntry}.");
    }

    public async Task<QcOrderBatchDto> UpdateBatchAsync(int docEntry, int absEntry, QcOrderBatchDto dto)
    {
        // The repository performs the write; this method only enforces that absEntry is one of the
        // order's options.
        await EnsureBatchOfOrderAsync(docEntry, absEntry);
        return await batchesService.UpdateAsync(absEntry, dto);
    }

    // Only the order's own options may be edited or locked from this surface.
    private async Task EnsureBatchOfOrderAsync(int docEntry, int absEntry)
    {
        // Rebuilds the full option list, log query included, on every check.
        var options = await GetAsync(docEntry);
        if (!options.Any(b => b.AbsEntry == absEntry))
            throw new KeyNotFoundException($"Batch {absEntry} does not belong to QC order {docEntry}.");
    }

    /// <summary>
    /// Order types whose BaseOrder is offered as a reference option in GetAsync.
    /// </summary>
    private static readonly string[] OriginReferenceTypes = new[] { "C", "U" };

    // The batches the order's source document line moved (OITL/ITL1 by object type, entry and
    // line), one option per batch with the summed quantity. An order without a numeric base
    // type or a base entry has none. The mapped log carries no warehouse, so originalWarehouse
    // does not narrow the list.
    private async Task<List<QcOrderBatchOptionDto>> GetDocumentBatches(
        string? baseType, int? baseDocEntry, int? baseLineNumber, string? originalWarehouse)
    {
        // baseType must parse as an integer, for example " 15" becomes 15; a non-numeric or
        // missing type, or no base entry, gives no options.
        if (!int.TryParse((baseType ?? "").Trim(), out var docType) || baseDocEntry is null)
            return new List<QcOrderBatchOptionDto>();

        // A null baseLineNumber takes every line of the document. Log lines reach the batch master
        // through ItemCode and SysNumber, and quantities are summed per batch, with a null sum
        // becoming 0.
        var rows = await (from log in beasContext.InventoryTransactionLogs.AsNoTracking()
                          where log.DocType == docType && log.DocEntry == baseDocEntry.Value
                                && (baseLineNumber == null || log.DocLine == baseLineNumber.Value)
                          join line in beasContext.InventoryTransactionLogLines.AsNoTracking() on log.LogEntry equals line.LogEntry
                          join batch in beasContext.BatchNumbers.AsNoTracking()
                              on new { line.ItemCode, line.SysNumber } equals new { batch.ItemCode, batch.SysNumber }
                          group line.Quantity by new { batch.AbsEntry, batch.DistNumber, batch.Status } into g
                          select new { g.Key.AbsEntry, g.Key.DistNumber, g.Key.Status, Quantity = g.Sum() ?? 0m })
                         .ToListAsync();

        // Ordering uses the untrimmed DistNumber. The summed quantity loses its sign, so -5 and -3
        // give -8, shown as 8.
        return rows.OrderBy(r => r.DistNumber)
            .Select(r => new QcOrderBatchOptionDto
            {
                DistNumber = (r.DistNumber ?? "").Trim(),
                Quantity = Math.Abs(r.Quantity),
                AbsEntry = r.AbsEntry,
                Status = ToStatusCode(r.Status)
            })
            .ToList();
    }

    // Batch status per the OBTN status codes
    private static string? ToStatusCode(string? obtnStatus) => (obtnStatus ?? "").Trim() switch
    {
        "0" => "released",      // Normal
        "1" => "notAccessible", // Not accessible
        "2" => "locked",        // Locked
        _ => null
    };
}
