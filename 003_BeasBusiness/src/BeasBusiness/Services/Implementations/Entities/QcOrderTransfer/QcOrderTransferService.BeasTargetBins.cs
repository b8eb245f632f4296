/*
 * Books each resolved line that names a target bin into that bin after a document has been
 * created. The document's journal rows are read in one query. Each such line is then matched to a
 * row by position and target warehouse, and that row's transaction number and instance go into a
 * booking request. Failures are collected as messages, so one bad line does not stop the rest.
 */
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.InventoryValuation;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer;

public partial class QcOrderTransferService : IQcOrderTransferRepository
{
    /// <summary>
    /// Books the lines of a posted document that carry a target bin into that bin. Each
    /// line is located in the inventory journal (OIVL/OIVK) of the document. Problems are
    /// collected and returned instead of thrown.
    /// </summary>
    private async Task<List<string>> BookBeasTargetBinsAsync(int objectType, int createdDocEntry,
        IReadOnlyList<ResolvedLine> lines)
    {
        var errors = new List<string>();
        // With no line to book, the journal query is skipped and an empty list is returned.
        if (!lines.Any(l => l.BeasTargetBin != null))
            return errors;

        List<(int? DocLineNum, string LocCode, int LayerId, int? TransNum, int? Instance)> journal;
        try
        {
            // Valuation lines and layers are joined on TransSeq, and only rows created by this
            // document entry and object type are kept.
            var rows = await (from line in beasContext.InventoryValuationLines.AsNoTracking()
                              join layer in beasContext.InventoryValuationLayers.AsNoTracking()
                                  on line.TransSeq equals layer.TransSeq
                              where line.TransType == objectType && line.CreatedBy == createdDocEntry
                              select new { line.DocLineNum, line.LocCode, layer.LayerId, layer.TransNum, layer.Instance })
                .ToListAsync();
            journal = rows.Select(e => (e.DocLineNum, e.LocCode, e.LayerId, e.TransNum, e.Instance)).ToList();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // If the journal cannot be read, the call ends with this single message and no line is
            // booked.
            errors.Add($"Bins of document {createdDocEntry} (object {objectType}): the inventory journal (OIVL/OIVK) could not be read — {ex.Message}");
            return errors;
        }

        var userName = "BeasWeb " + AppVersion.Current;
        var machineName = Environment.MachineName;

        // The loop index is used as the document line number, so the lines must be in the
        // document's line order.
        for (var index = 0; index < lines.Count; index++)
        {
            var line = lines[index];
            if (line.BeasTargetBin == null)
                continue;

            // If one line has several layers, say LayerIds 7 and 5, the row with LayerId 5 is
            // used.
            var entry = journal
                .Where(e => e.DocLineNum == index && e.LocCode == line.TargetWarehouse)
                .OrderBy(e => e.LayerId)
                .FirstOrDefault();
            // FirstOrDefault on a tuple returns a default tuple with null fields, so a line with
            // no matching row also ends up here.
            if (!entry.TransNum.HasValue || !entry.Instance.HasValue)
            {
                errors.Add($"Bin {line.BeasTargetBin}: no inventory journal entry (OIVL/OIVK) found for line {index} of document {createdDocEntry} (object {objectType}).");
                continue;
            }

            // Errors are caught for each line, so later lines are still booked.
            try
            {
                var batchKey = await BeasBatchKeyAsync(line);
                var result = await binBooking.BookAsync(new BeasBinBookingRequest(entry.TransNum.Value,
                    entry.Instance.Value, batchKey, line.BeasTargetBin, "", line.Quantity, "", machineName, userName));
                if (!result.Booked)
                    errors.Add("Bin " + line.BeasTargetBin + ": " + result.Message);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                errors.Add("Bin " + line.BeasTargetBin + ": " + ex.Message);
            }
        }

        return errors;
    }
}
