using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.InventoryValuation;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.Shared;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions
{
    public partial class InventoryTransactionsService : IInventoryTransactionsRepository
    {
        /// <summary>
        /// Books the bin transactions for a document that has just been posted to SAP,
        /// keeping BEAS_WHSBINITEM in step with what SAP put on the bins.
        ///
        /// The valuation calculation has already copied SAP's OIVL/OIVK to BEAS_OIVL/BEAS_OIVK
        /// (the document type and entry are read from BEAS_OIVL), so that is the
        /// primary key: per document line, BEAS_OIVL is joined to BEAS_OIVK on TransSeq,
        /// and BEAS_OIVK carries the transaction number and the per-line instance.
        ///
        /// Only possible once the valuation calc has run, so this is best-effort. A
        /// line that does not resolve is reported, never guessed.
        /// </summary>
        private async Task<List<InventoryTransactionBinBookingErrorDto>> BookBeasBinsAsync(
            int objectType,
            string document,
            int documentEntry,
            IReadOnlyList<BeasBinMovement> movements)
        {
            var errors = new List<InventoryTransactionBinBookingErrorDto>();
            // With no movements nothing is queried or logged and an empty list comes back.
            if (movements.Count == 0)
            {
                return errors;
            }

            // All valuation layers for the document are loaded once, then matched per line in
            // memory instead of querying per movement.
            var layers = await (
                from line in beasContext.InventoryValuationLines.AsNoTracking()
                join layer in beasContext.InventoryValuationLayers.AsNoTracking()
                    on line.TransSeq equals layer.TransSeq
                where line.TransType == objectType && line.CreatedBy == documentEntry
                select new
                {
                    line.DocLineNum,
                    line.LocCode,
                    line.InQty,
                    line.OutQty,
                    layer.LayerId,
                    layer.TransNum,
                    layer.Instance
                }).ToListAsync();

            var computerName = Environment.MachineName;

            foreach (var movement in movements)
            {
                // Every failure is recorded against the current movement's line index and bin
                // code.
                void Fail(string message) => errors.Add(new InventoryTransactionBinBookingErrorDto
                {
                    LineNumber = movement.LineIndex,
                    BinCode = movement.BinCode,
                    Message = message
                });

                // Only the lowest LayerId per document line is used, so a line spread over several
                // valuation layers is always booked against its first layer's transaction number
                // and instance.
                var layer = layers
                    .Where(e => e.DocLineNum == movement.LineIndex)
                    .OrderBy(e => e.LayerId)
                    .FirstOrDefault();

                // A line with no matching layer, or with a null TransNum or Instance, is reported
                // and skipped rather than booked against a guessed journal entry.
                if (layer is null || layer.TransNum is null || layer.Instance is null)
                {
                    Fail($"No inventory journal entry (OIVL/OIVK) found for line {movement.LineIndex} of {document} {documentEntry}.");
                    continue;
                }

                var batchNumber = await BeasBatchKeyAsync(movement.Line);

                // A posting line books its own batch key and quantity, in or out alike.
                var batchAllocations = new List<(string Batch, decimal Quantity)>
                {
                    (batchNumber, movement.Line.Quantity)
                };

                foreach (var (batch, quantity) in batchAllocations)
                {
                    var result = await binBooking.BookAsync(new BeasBinBookingRequest(
                        TransNum: layer.TransNum.Value,
                        Instance: layer.Instance.Value,
                        BatchNum: batch,
                        BinCode: movement.BinCode,
                        Rfid: movement.Line.Rfid,
                        Quantity: quantity,
                        PersonnelId: "",
                        StationId: computerName,
                        Version: movement.Line.Version ?? ""));

                    // On the first failed allocation the rest of that line's allocations are
                    // skipped, but the other lines are still booked, so errors hold at most one
                    // entry per movement.
                    if (!result.Booked)
                    {
                        Fail(result.Message);
                        break;
                    }
                }
            }

            if (errors.Count > 0)
            {
                // Failures are logged here and also returned to the caller; the document is
                // already posted, so nothing is rolled back.
                logger.LogError(
                    "{Document} {DocumentEntry} was posted, but {Count} BEAS bin booking(s) failed — BEAS_WHSBINITEM is out of step: {Errors}",
                    document, documentEntry, errors.Count,
                    string.Join(" | ", errors.Select(e => $"line {e.LineNumber}, bin {e.BinCode}: {e.Message}")));
            }

            return errors;
        }
    }
}
