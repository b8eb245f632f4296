/*
 * Exposes the audit log as a query and checks its hash chain. VerifyChainAsync loads every row
 * ordered by sequence number and walks them once, carrying the previous row's hash and sequence
 * number forward. Each row is tested for a sequence gap, for a PreviousHash that differs from the
 * prior row's Hash, and for a Hash that differs from one recomputed from its fields. Every failure
 * adds a break and clears IsValid, so one row can report up to three breaks, and checking
 * continues past the first.
 */
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Audit;
using BeasBusiness.Models.Audit;
using BeasBusiness.Others.Audit;
using BeasBusiness.Services.Repositories.System;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.Audit
{
    public class AuditLogsService : IAuditLogsRepository
    {
        private readonly BeasDbContext beasContext;

        public AuditLogsService(BeasDbContext beasContext) => this.beasContext = beasContext;

        /// <summary>
        /// AsExpandable lets LinqKit expand the mapping expression before EF Core translates it, so
        /// callers can keep composing the query in the database.
        /// </summary>
        public IQueryable<AuditLogDto> Get() =>
            beasContext.AuditLogs.AsNoTracking().AsExpandable().Select(AuditLogMapper.FromDbToDto);

        public async Task<AuditChainVerificationDto> VerifyChainAsync(CancellationToken ct = default)
        {
            var rows = await beasContext.AuditLogs
                .AsNoTracking()
                .OrderBy(a => a.SequenceNumber)
                .ToListAsync(ct);

            var result = new AuditChainVerificationDto
            {
                TotalRecords = rows.Count,
                VerifiedAtUtc = DateTime.UtcNow,
                IsValid = true,
            };

            // With no rows the chain counts as valid and the first and last sequence numbers stay
            // unset.
            if (rows.Count == 0) return result;

            result.FirstSequenceNumber = rows[0].SequenceNumber;
            result.LastSequenceNumber = rows[^1].SequenceNumber;

            // The first row has no predecessor, so its PreviousHash must equal this fixed initial
            // value; after each row this becomes that row's stored, trimmed Hash.
            var expectedPreviousHash = "0000000000000000000000000000000000000000000000000000000000000000";
            long? prevSeq = null;

            foreach (var row in rows)
            {
                // Skipped for the first row; e.g. 41 followed by 43 reports a gap at 43 with
                // PreviousSequenceNumber 41.
                if (prevSeq.HasValue && row.SequenceNumber != prevSeq.Value + 1)
                {
                    result.Breaks.Add(new AuditChainBreakDto
                    {
                        SequenceNumber = row.SequenceNumber,
                        PreviousSequenceNumber = prevSeq,
                        Reason = "Sequence number gap",
                        ExpectedHash = expectedPreviousHash,
                        ActualHash = (row.PreviousHash ?? "").Trim(),
                    });
                    result.IsValid = false;
                }

                if (!string.Equals((row.PreviousHash ?? "").Trim(), expectedPreviousHash, StringComparison.Ordinal))
                {
                    result.Breaks.Add(new AuditChainBreakDto
                    {
                        SequenceNumber = row.SequenceNumber,
                        PreviousSequenceNumber = prevSeq,
                        Reason = "PreviousHash does not match prior record's Hash",
                        ExpectedHash = expectedPreviousHash,
                        ActualHash = (row.PreviousHash ?? "").Trim(),
                    });
                    result.IsValid = false;
                }

                // Trimmed so both the comparison and the value carried forward ignore whitespace
                // around the stored column value.
                var actualHash = (row.Hash ?? "").Trim();

                if (!HashMatches(row, actualHash, out var expectedHash))
                {
                    result.Breaks.Add(new AuditChainBreakDto
                    {
                        SequenceNumber = row.SequenceNumber,
                        PreviousSequenceNumber = prevSeq,
                        Reason = "Hash mismatch — record contents have been tampered with",
                        ExpectedHash = expectedHash,
                        ActualHash = actualHash,
                    });
                    result.IsValid = false;
                }

                // The stored hash, not the recomputed one, is carried forward, so a row whose
                // contents changed is reported for itself while its successor's link is still
                // judged against what is stored.
                expectedPreviousHash = actualHash;
                prevSeq = row.SequenceNumber;
            }

            return result;
        }

        /// <summary>
        /// Matches a stored row against its stored hash.
        ///
        /// Modern rows store the timestamp truncated to 10 ticks (see
        /// AuditInterceptor.CollectAuditEvents — the column can sit below the app's .NET clock).
        /// The first shipped build hashed without that truncation, so its rows can carry a few
        /// nanoseconds: if the exact stored value misses, fall back to the 9 nearest ticks.
        /// A tampered row matches none of them.
        /// </summary>
        private static bool HashMatches(AuditLogDB row, string actualHash, out string expectedHash)
        {
            // Relabels the value as UTC without shifting its ticks, so the hashed timestamp keeps
            // the stored value.
            var ts = DateTime.SpecifyKind(row.TimestampUtc, DateTimeKind.Utc);

            expectedHash = RowHash(row, ts);
            if (string.Equals(expectedHash, actualHash, StringComparison.Ordinal)) return true;

            // A value that is not a multiple of 10 ticks cannot be a truncated one, so only the
            // exact match counts; e.g. ticks ending in 120 also try 121 through 129, while ticks
            // ending in 123 try nothing more.
            if (ts.Ticks % 10 != 0) return false;

            for (var delta = 1; delta < 10; delta++)
                if (string.Equals(RowHash(row, ts.AddTicks(delta)), actualHash, StringComparison.Ordinal)) return true;

            return false;
        }

        /// <summary>
        /// Every input comes from the row itself; PreviousHash and, when present, Source are
        /// trimmed, so surrounding whitespace does not change the result.
        /// </summary>
        private static string RowHash(AuditLogDB row, DateTime timestampUtc) =>
            HashChainHelper.ComputeHash(
                row.SequenceNumber, row.EntityName, row.EntityKey, row.Operation,
                row.OldValues, row.NewValues, row.UserCode, timestampUtc,
                row.Reason, row.Version, (row.PreviousHash ?? "").Trim(), row.Source?.Trim());
    }
}
