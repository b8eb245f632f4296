/*
 * Builds the transfer lines for a QC order. It reads the item's batch and serial flags and
 * inventory unit, then totals the positive quantities posted in the inventory transaction log
 * against the order's base document line, grouped by system number and warehouse. Those system
 * numbers are resolved to their distinct numbers and versions and passed to BuildLines. If no line
 * results, one fallback line is added. Moved quantities, transfer totals and on-hand stock are
 * then applied, and batch orders may be offered the whole batch.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.InventoryTransactionLog;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer
{
    public partial class QcOrderTransferService : IQcOrderTransferRepository
    {
        /// <summary>
        /// Builds the transfer lines for a QC order from what has already been posted against
        /// its base line. When nothing has been posted yet a single row carries what is
        /// outstanding through <see cref="FallbackLine"/>.
        /// </summary>
        private async Task<LoadedLines> LoadLinesAsync(QcOrderDB order)
        {
            // A missing DocEntry becomes 0, which is then passed to the moved-per-number and
            // transferred-total lookups.
            int docEntry = order.DocEntry ?? 0;
            // Trailing spaces are removed so the item, serial and batch queries all compare
            // against the same trimmed code.
            string itemCode = order.ItemCode.TrimEnd();
            string? orderBatch = OrderBatch(order);

            // If no item row matches, item is null, so both flags compare false and the unit falls
            // back to the order's own unit.
            var item = await beasContext.Items
                .AsNoTracking()
                .Where(i => i.ItemCode == itemCode)
                .Select(i => new
                {
                    i.ManageBatchNumbers,
                    i.ManageSerialNumbers,
                    i.InventoryUoMCode
                })
                .FirstOrDefaultAsync();

            var documentItem = new LineItem(
                BatchManaged: item?.ManageBatchNumbers == "Y",
                SerialManaged: item?.ManageSerialNumbers == "Y",
                // The item's inventory unit of measure, which need not be the order's.
                Unit: (item?.InventoryUoMCode ?? order.UnitOfMeasure)?.TrimEnd());

            // What has already been posted against the order's base line, per number and
            // per warehouse.
            var posted = new List<PostedQuantity>();

            // The log is read only when the item is numbered, BaseType parses as an integer (" 17
            // " gives 17) and both base entry and base line are set; otherwise posted stays empty.
            if (documentItem.Numbered && int.TryParse((order.BaseType ?? "").Trim(), out int baseObjectType) &&
                order.BaseDocEntry is { } baseDocEntry && order.BaseLineNumber is { } baseLineNumber)
            {
                // Only transfers against this line count.
                var moved = await beasContext.InventoryTransactionLogs
                    .AsNoTracking()
                    .Where(log =>
                        log.DocType == baseObjectType &&
                        log.DocEntry == order.BaseDocEntry &&
                        log.DocLine == order.BaseLineNumber)
                    .Join(
                        beasContext.InventoryTransactionLogLines.AsNoTracking(),
                        log => log.LogEntry,
                        line => line.LogEntry,
                        (log, line) => new { log, line })
                    .Where(p => (p.line.Quantity ?? 0) > 0)
                    .Select(p => new
                    {
                        p.line.SysNumber,
                        p.log.WarehouseCode,
                        p.line.Quantity
                    })
                    .ToListAsync();

                // Warehouse codes are trimmed before grouping, so rows for number 5 in "01 " (3)
                // and "01" (2) merge into one row (5, "01", 5).
                posted = [.. moved
                    .GroupBy(r => (r.SysNumber, WarehouseCode: (r.WarehouseCode ?? "").TrimEnd()))
                    .Select(g => new PostedQuantity(g.Key.SysNumber, g.Key.WarehouseCode, g.Sum(r => r.Quantity ?? 0)))];
            }

            // Posted rows without a system number are left out of the number lookup.
            List<int> numbersById = [.. posted
                .Where(p => p.SysNumber.HasValue)
                .Select(p => p.SysNumber!.Value)
                .Distinct()];

            Dictionary<int, NumberInfo> numbers = [];
            if (numbersById.Count > 0)
            {
                // A serial-managed item is looked up in SerialNumbers and any other item in
                // BatchNumbers; ToDictionary throws if two returned rows share a system number.
                if (documentItem.SerialManaged)
                {
                    numbers = (await beasContext.SerialNumbers
                            .AsNoTracking()
                            .Where(s => s.ItemCode == itemCode && s.SysNumber != null && numbersById.Contains(s.SysNumber.Value))
                            .Select(s => new { s.SysNumber, s.DistNumber, s.Version })
                            .ToListAsync())
                        .ToDictionary(s => s.SysNumber!.Value, s => new NumberInfo(s.DistNumber ?? "", s.Version));
                }
                else
                {
                    numbers = (await beasContext.BatchNumbers
                            .AsNoTracking()
                            .Where(b => b.ItemCode == itemCode && b.SysNumber != null && numbersById.Contains(b.SysNumber.Value))
                            .Select(b => new { b.SysNumber, b.DistNumber, b.Version })
                            .ToListAsync())
                        .ToDictionary(b => b.SysNumber!.Value, b => new NumberInfo(b.DistNumber ?? "", b.Version));
                }
            }

            // Each line's number text and version come from the numbers dictionary built above.
            var lines = BuildLines(order, documentItem, posted, numbers);

            // The fallback only applies when BuildLines produced nothing, for example when nothing
            // has been posted yet.
            if (lines.Count == 0)
            {
                int? fallbackBaseLineNumber = null;
                // For a numbered item with a batch, the matching system number is looked up;
                // FirstOrDefaultAsync yields null when none matches, leaving the fallback line
                // without one.
                if (documentItem.Numbered && orderBatch != "")
                {
                    if (documentItem.SerialManaged)
                    {
                        fallbackBaseLineNumber = await beasContext.SerialNumbers
                            .AsNoTracking()
                            .Where(s => s.ItemCode == itemCode
                                && s.DistNumber == orderBatch)
                            .Select(s => s.SysNumber)
                            .FirstOrDefaultAsync();
                    }
                    else
                    {
                        fallbackBaseLineNumber = await beasContext.BatchNumbers
                            .AsNoTracking()
                            .Where(b => b.ItemCode == itemCode
                                && b.DistNumber == orderBatch)
                            .Select(b => b.SysNumber)
                            .FirstOrDefaultAsync();
                    }
                }
                // The fallback line is added to the list, so the quantity steps below also apply
                // to it.
                lines.Add(FallbackLine(order, documentItem, fallbackBaseLineNumber));
            }

            // What has been moved against this line, per number, and what is still to move.
            var movedPerSysNumber = documentItem.Numbered
                ? await MovedPerSysNumberAsync(docEntry, itemCode)
                : new Dictionary<int, (decimal, decimal)>();

            // These totals are returned with the lines as well as used for the quantities.
            TransferredTotals transferred = await GetTransferredTotalsAsync(docEntry);

            // On-hand stock is read after the fallback is added, so it covers every line that will
            // be returned.
            ApplyQuantities(lines, movedPerSysNumber, transferred, await OnHandAsync(itemCode, documentItem, lines));

            // Whole-batch offering needs a batch order, a batch-managed item and at least one line
            // with a system number.
            bool wholeBatchOffered = IsBatchOrder(order) && documentItem.BatchManaged && lines.Any(l => l.SysNumber.HasValue);
            if (wholeBatchOffered)
            {
                OfferWholeBatch(lines);
            }

            // The flag is returned so callers know whether OfferWholeBatch changed the lines.
            return new LoadedLines(lines, transferred, wholeBatchOffered);
        }
    }
}
