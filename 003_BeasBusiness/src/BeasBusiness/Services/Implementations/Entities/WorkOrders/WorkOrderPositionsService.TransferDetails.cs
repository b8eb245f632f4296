/*
 * Fills in warehouse, bin and batch or serial number data on work order goods movement DTOs,
 * changing the passed objects in place. For transfers, bin rows from two queries and batch rows
 * are each loaded once for all documents. They are then matched to each transfer in memory by
 * DocEntry and LineNum, giving one detail per batch or serial number, or one detail for the whole
 * line. For other movements, batch rows are grouped into batch DTOs. BuildDocumentBatchesQuery
 * joins inventory log headers to their lines, and JoinBinCodes turns bin rows into one display
 * string.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        /// <summary>
        /// Doplní k převodům umístění a rozpad podle šarží / sériových čísel pro každou položku.
        /// </summary>
        private async Task AttachTransferDetailsAsync(
            List<WorkOrderPositionGoodsMovementDto> transfers,
            CancellationToken ct)
        {
            // Returning early on an empty list skips all three database queries.
            if (transfers.Count == 0)
            {
                return;
            }

            // Duplicate document entries are removed so each document is requested once in the
            // shared filter list.
            var docEntries = transfers.Select(t => t.DocEntry).Distinct().ToList();

            // Rows from both bin queries go into one list, and IsFrom on each row tells the source
            // side from the target side.
            var bins = await BuildSapTransferBinsQuery(docEntries).ToListAsync(ct);
            bins.AddRange(await BuildBeasTransferBinsQuery(docEntries).ToListAsync(ct));

            // Batch rows for every document are fetched once and filtered per transfer below, so
            // there is no query per line.
            var batches = await ResolveDocumentBatchesAsync(StockTransferObjectType, docEntries, ct);

            foreach (var transfer in transfers)
            {
                // lineBins is kept because the per-batch details below pick their bins from it.
                var lineBins = bins
                    .Where(b => b.DocEntry == transfer.DocEntry && b.LineNum == transfer.LineNum)
                    .ToList();
                // The line-level bins must be set before the details are built, because the
                // fallback TransferDetail copies these joined values.
                transfer.FromBinCode = JoinBinCodes(lineBins.Where(b => b.IsFrom));
                transfer.ToBinCode = JoinBinCodes(lineBins.Where(b => !b.IsFrom));

                // Rows without a distinct number are dropped. AbsEntry is part of the key, so the
                // same number under two entries gives two separate details.
                var details = batches
                    .Where(b => b.DocEntry == transfer.DocEntry
                        && b.LineNum == transfer.LineNum
                        && b.DistNumber != null)
                    .GroupBy(b => (b.AbsEntry, b.DistNumber!, b.IsSerial))
                    .Select(group => BatchTransferDetail(transfer, group.Key, group.ToList(), lineBins))
                    .ToList();

                // When a line has no batch or serial rows, it still gets one detail that mirrors
                // the whole line, so Details is never empty.
                transfer.Details = details.Count > 0
                    ? details
                    : [TransferDetail(transfer)];
            }
        }

        /// <summary>
        /// Doplní k pohybům šarže a sériová čísla z dokladů daného typu.
        /// </summary>
        private async Task AttachMovementBatchesAsync(
            List<WorkOrderPositionGoodsMovementDto> movements,
            int docType,
            CancellationToken ct)
        {
            // All movements share one batch lookup, which is done over the distinct document
            // entries.
            var docEntries = movements
                .Select(m => m.DocEntry)
                .Distinct()
                .ToList();

            var batches = await ResolveDocumentBatchesAsync(docType, docEntries, ct);

            foreach (var movement in movements)
            {
                // Rows with the same number, serial flag and status are merged. Their signed
                // quantities are summed and then made positive, so rows of -3 and -2 give 5.
                movement.Batches = batches
                    .Where(b => b.DocEntry == movement.DocEntry
                        && b.LineNum == movement.LineNum
                        && b.DistNumber != null)
                    .GroupBy(b => (b.DistNumber!, b.IsSerial, b.BatchStatus))
                    .Select(group => new WorkOrderPositionMovementBatchDto
                    {
                        BatchNumber = group.Key.IsSerial ? null : group.Key.Item1,
                        SerialNumber = group.Key.IsSerial ? group.Key.Item1 : null,
                        Quantity = Math.Abs(group.Sum(b => b.Quantity ?? 0)),
                        BatchStatus = group.Key.Item3
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// This fallback detail has no batch or serial number and copies the warehouses, bins and
        /// quantity of the transfer line.
        /// </summary>
        private static WorkOrderPositionTransferDetailDto TransferDetail(WorkOrderPositionGoodsMovementDto transfer) =>
            new()
            {
                FromWarehouseCode = transfer.FromWarehouseCode,
                FromBinCode = transfer.FromBinCode,
                ToWarehouseCode = transfer.ToWarehouseCode,
                ToBinCode = transfer.ToBinCode,
                Quantity = transfer.Quantity
            };

        /// <summary>
        /// A bin row matches this batch by AbsEntry or by its trimmed batch number. The null check
        /// stops two null entries from matching. The first negative row gives the source warehouse
        /// and the first positive row gives the target, each falling back to the line's warehouse.
        /// Only positive rows count toward quantity, so -4 in W1 and +4 in W2 give W1 to W2 with
        /// quantity 4.
        /// </summary>
        private static WorkOrderPositionTransferDetailDto BatchTransferDetail(
            WorkOrderPositionGoodsMovementDto transfer,
            (int? AbsEntry, string DistNumber, bool IsSerial) batch,
            List<DocumentBatchRow> movements,
            List<TransferBinRow> lineBins)
        {
            var batchBins = lineBins
                .Where(b => (b.BatchAbsEntry != null && b.BatchAbsEntry == batch.AbsEntry)
                    || b.BatchNumber?.Trim() == batch.DistNumber)
                .ToList();

            return new WorkOrderPositionTransferDetailDto
            {
                BatchNumber = batch.IsSerial ? null : batch.DistNumber,
                SerialNumber = batch.IsSerial ? batch.DistNumber : null,
                FromWarehouseCode = movements
                        .Where(m => m.Quantity < 0)
                        .Select(m => m.WarehouseCode)
                        .FirstOrDefault()
                    ?? transfer.FromWarehouseCode,
                FromBinCode = JoinBinCodes(batchBins.Where(b => b.IsFrom)),
                ToWarehouseCode = movements
                        .Where(m => m.Quantity > 0)
                        .Select(m => m.WarehouseCode)
                        .FirstOrDefault()
                    ?? transfer.ToWarehouseCode,
                ToBinCode = JoinBinCodes(batchBins.Where(b => !b.IsFrom)),
                Quantity = movements
                    .Where(m => m.Quantity > 0)
                    .Sum(m => m.Quantity)
            };
        }

        /// <summary>
        /// Builds a no-tracking, read-only query and does not run it, so the caller can compose it
        /// further. Each log line becomes a row that carries its header's DocEntry, DocLine and
        /// warehouse, filtered to one document type and the given entries.
        /// </summary>
        internal IQueryable<DocumentBatchRow> BuildDocumentBatchesQuery(
            int docType,
            IReadOnlyCollection<int> docEntries)
        {
            return beasContext.InventoryTransactionLogs.AsNoTracking()
                .Join(
                    beasContext.InventoryTransactionLogLines.AsNoTracking(),
                    log => log.LogEntry,
                    line => line.LogEntry,
                    (log, line) => new { log, line })
                .Where(x => x.log.DocType == docType && docEntries.Contains(x.log.DocEntry))
                .Select(x => new DocumentBatchRow(
                    x.log.DocEntry,
                    x.log.DocLine,
                    x.log.WarehouseCode,
                    x.line.ItemCode,
                    x.line.SysNumber,
                    x.line.Quantity,
                    null,
                    null,
                    false,
                    null));
        }

        /// <summary>
        /// Codes are trimmed, empty ones are dropped and duplicates removed, so " A1", "A1" and
        /// "B2" give "A1, B2". If nothing is left, the result is null rather than an empty string.
        /// </summary>
        private static string? JoinBinCodes(IEnumerable<TransferBinRow> bins)
        {
            var distinct = string.Join(
                ", ",
                bins.Select(b => b.BinCode?.Trim()).Where(code => !string.IsNullOrEmpty(code)).Distinct());
            return distinct.Length == 0 ? null : distinct;
        }
    }
}
