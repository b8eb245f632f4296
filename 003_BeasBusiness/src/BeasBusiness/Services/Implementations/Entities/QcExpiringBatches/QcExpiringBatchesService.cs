using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Models.QcExpiringBatch;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcExpiringBatches;

/// <summary>
/// Blocks batches by expiry: every released batch whose expiry (or second shelf life)
/// falls before the limit date is set to not accessible through the SAP service layer.
/// A blocked batch leaves the released status and is not selected again.
/// </summary>
public class QcExpiringBatchesService : IQcExpiringBatchesRepository
{
    /// <summary>
    /// Batch status value compared against BatchNumberDetails rows; only released batches are
    /// loaded.
    /// </summary>
    private const string ReleasedStatus = "0";
    private const string NotAccessibleStatus = "bdsStatus_NotAccessible";
    /// <summary>
    /// Upper bound on the day window, roughly one hundred years, keeping AddDays within DateTime
    /// range.
    /// </summary>
    internal const int MaxDays = 36_500;

    private readonly BeasDbContext beasContext;
    private readonly ISapServiceLayerClient sapClient;

    public QcExpiringBatchesService(BeasDbContext beasContext, ISapServiceLayerClient sapClient)
    {
        this.beasContext = beasContext;
        this.sapClient = sapClient;
    }

    public async Task<QcExpiringBatchBlockResultDto> BlockAsync(int days)
    {
        // Zero is allowed and means today: anything expiring before today is blocked.
        if (days < 0 || days > MaxDays)
            throw new ValidationException($"Days must be between 0 and {MaxDays}.");

        // A batch expiring exactly on the limit date is not selected.
        var limitDate = DateTime.Today.AddDays(days);

        var candidates = await LoadCandidatesAsync(limitDate);

        var blocked = new List<QcExpiringBatchDto>();
        var failed = new List<QcExpiringBatchDto>();

        // One batch can have several origin rows (e.g. per warehouse), so the PATCH is sent once
        // per AbsEntry and its outcome is copied to every row.
        foreach (var batch in candidates.GroupBy(c => c.AbsEntry))
        {
            // All rows of a group share the batch's dates and item, so the first row decides.
            var first = batch.First();

            if (!QcBatchExpiryRule.IsExpiring(
                    first.ExpDate, first.MnfDate, first.SecondShelfLife, limitDate))
                continue;

            // Each PATCH is awaited in turn; no batch is sent in parallel.
            var error = await TryBlockAsync(first.AbsEntry);

            foreach (var candidate in batch)
                (error is null ? blocked : failed).Add(ToDto(candidate, error));
        }

        return new QcExpiringBatchBlockResultDto
        {
            Days = days,
            LimitDate = limitDate,
            BlockedCount = blocked.Count,
            FailedCount = failed.Count,
            Blocked = blocked,
            Failed = failed
        };
    }

    /// <summary>
    /// Every qc_origin_batches row of a BN origin with an expiry date whose batch is
    /// still released, joined to its BatchNumberDetails and the item.
    /// </summary>
    private async Task<List<ExpiringBatchCandidate>> LoadCandidatesAsync(DateTime limitDate)
    {
        // The expiry rule is applied in memory afterwards, so this query loads every released BN
        // batch with an expiry date, not only those before the limit.
        var rows = await (from b in beasContext.QcOriginBatches
                          where b.OriginType == QcOriginBatchDb.BnOriginType
                                && b.ExpDate != null
                          join d in beasContext.BatchNumbers on b.BatchNumber equals d.AbsEntry
                          where d.Status == ReleasedStatus
                          join i in beasContext.Items on b.ItemCode equals i.ItemCode
                          select new
                          {
                              // The batch's own dates from BatchNumberDetails are used, not the
                              // expiry stored on the origin row.
                              d.AbsEntry,
                              b.ItemCode,
                              i.ItemName,
                              b.DistNumber,
                              b.WhsCode,
                              // The batch's quantity in the row's warehouse (OBTQ).
                              Quantity = beasContext.BatchNumberWarehouses
                                  .Where(q => q.MdAbsEntry == d.AbsEntry && q.WhsCode == b.WhsCode)
                                  .Sum(q => q.Quantity),
                              d.ExpDate,
                              d.MnfDate,
                              SecondShelfLife = i.SecondShelfLife ?? 0
                          })
                         .ToListAsync();

        return rows.Select(r => new ExpiringBatchCandidate(
                       r.AbsEntry, r.ItemCode, r.ItemName, r.DistNumber, r.WhsCode,
                       r.Quantity, r.ExpDate, r.MnfDate, r.SecondShelfLife))
                   .ToList();
    }

    /// <summary>
    /// Per-batch isolation lives here: each SAP failure is captured for that batch
    /// alone, so one failing batch does not stop the others.
    /// </summary>
    private async Task<string?> TryBlockAsync(int absEntry)
    {
        try
        {
            // The PATCH changes only Status; other batch fields are not sent.
            await sapClient.PatchAsync($"BatchNumberDetails({absEntry})",
                new { Status = NotAccessibleStatus });
            return null;
        }
        catch (HttpRequestException ex)
        {
            // Only HttpRequestException is captured; any other exception ends the whole run,
            // leaving already blocked batches blocked.
            return ex.Message;
        }
    }

    private static QcExpiringBatchDto ToDto(ExpiringBatchCandidate candidate, string? error) => new()
    {
        ItemCode = candidate.ItemCode,
        ItemName = candidate.ItemName,
        DistNumber = candidate.DistNumber,
        WhsCode = candidate.WhsCode,
        Quantity = candidate.Quantity,
        ExpDate = candidate.ExpDate,
        MnfDate = candidate.MnfDate,
        Error = error
    };

    private sealed record ExpiringBatchCandidate(
        int AbsEntry, string ItemCode, string ItemName, string DistNumber, string WhsCode,
        decimal? Quantity, DateTime? ExpDate, DateTime? MnfDate, decimal SecondShelfLife);
}
