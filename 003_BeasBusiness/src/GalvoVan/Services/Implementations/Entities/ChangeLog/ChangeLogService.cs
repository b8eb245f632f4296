/*
 * Appends rows to the change log and reads them back by type and first identifier. Info entries
 * and change entries are each mapped to a database row, with text cut to column limits. Both then
 * share one write path: it opens a serializable transaction when none is active, numbers the batch
 * as one block after the current maximum, and retries when another writer takes part of that
 * block. Reads return DTOs with the newest rows first.
 */
using System.Collections.ObjectModel;
using System.Data;
using BeasBusiness.Data;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ChangeLog
{
    public class ChangeLogService : IChangeLogRepository
    {
        /// <summary>
        /// Info rows carry this value both as ChangeType and as KeyField1.
        /// </summary>
        private const string InfoChangeType = "info";
        private const string WebAppOrigin = "Web";
        /// <summary>
        /// Notes, old values and new values are all cut to this many characters before saving.
        /// </summary>
        private const int NoteMaxLength = 255;
        private const int VersionMaxLength = 30;
        private const int OriginDetailMaxLength = 100;
        /// <summary>
        /// Counts the first try as well, so four conflicts are retried and the fifth failure
        /// propagates.
        /// </summary>
        private const int MaxNumberAttempts = 5;

        private readonly BeasDbContext beasContext;

        public ChangeLogService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Goes through the batch path with a one-element array, so index 0 holds the number this
        /// entry received.
        /// </summary>
        public async Task<int> WriteInfoAsync(ChangeLogInfoEntry entry, CancellationToken ct = default)
        {
            var numbers = await WriteInfoRangeAsync(new[] { entry }, ct);
            return numbers[0];
        }

        /// <summary>
        /// AddRange runs BuildRow on every entry at once, so a null Note or OriginDetail throws
        /// from Truncate before any database work.
        /// </summary>
        public Task<IReadOnlyList<int>> WriteInfoRangeAsync(IReadOnlyCollection<ChangeLogInfoEntry> entries, CancellationToken ct = default)
        {
            var rows = new List<ChangeLogDB>();
            rows.AddRange(entries.Select(BuildRow));
            return WriteRowsAsync(rows, ct);
        }

        public Task<IReadOnlyList<int>> WriteChangesAsync(IReadOnlyCollection<ChangeLogChangeEntry> entries, CancellationToken ct = default)
        {
            var rows = new List<ChangeLogDB>();
            rows.AddRange(entries.Select(BuildRow));
            return WriteRowsAsync(rows, ct);
        }

        /// <summary>
        /// True when at least one row has this Type and Identifier1; no rows are loaded.
        /// </summary>
        public Task<bool> ExistsForMaintenanceNumberAsync(string type, string key, CancellationToken ct = default) =>
            beasContext.ChangeLogs.AsNoTracking().AnyAsync(x => x.Type == type && x.Identifier1 == key, ct);

        /// <summary>
        /// Rows with equal timestamps fall back to the higher number first.
        /// </summary>
        public Task<List<ChangeLogEntryDto>> GetByTypeAndKeyAsync(string type, string key, CancellationToken ct = default) =>
            beasContext.ChangeLogs.AsNoTracking()
                .Where(x => x.Type == type && x.Identifier1 == key)
                .OrderByDescending(x => x.ChangedTimestamp).ThenByDescending(x => x.Number)
                .Select(x => new ChangeLogEntryDto
                {
                    ChangeNumber = x.Number,
                    ChangeType = x.ChangeType,
                    FieldName = x.FieldName,
                    OldValue = x.OldValue,
                    NewValue = x.NewValue,
                    ChangedAt = x.ChangedTimestamp,
                    ChangedBy = x.ChangedUser,
                    Identifier2 = x.Identifier2
                })
                .ToListAsync(ct);

        public Task<List<ChangeLogEntryDto>> GetByEntityKeyAsync(string type, string key, CancellationToken ct = default) =>
            GetByTypeAndKeyAsync(type, key, ct);

        private async Task<IReadOnlyList<int>> WriteRowsAsync(IReadOnlyList<ChangeLogDB> rows, CancellationToken ct)
        {
            // An empty batch returns an empty list without opening a transaction or running a
            // query.
            if (rows.Count == 0)
            {
                return Array.Empty<int>();
            }

            // Serializable serializes writers on the MAX(number) read so two concurrent
            // writers cannot take the same number block; a competing key still surfaces as
            // a duplicate-key insert exception, which is retried below.
            var tx = beasContext.Database.IsRelational() && beasContext.Database.CurrentTransaction == null
                ? await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable, ct)
                : null;

            // Commits only a transaction this method opened. When the caller already has one, or
            // the provider is not relational, tx is null and SaveChanges runs inside whatever the
            // caller set up.
            try
            {
                var numbers = await InsertWithNextNumbersAsync(rows, ct);
                if (tx is not null)
                {
                    await tx.CommitAsync(ct);
                }

                return numbers;
            }
            finally
            {
                // Disposing a transaction that was not committed, as happens after an exception,
                // rolls it back.
                if (tx is not null)
                {
                    await tx.DisposeAsync();
                }
            }
        }

        private async Task<IReadOnlyList<int>> InsertWithNextNumbersAsync(IReadOnlyList<ChangeLogDB> rows, CancellationToken ct)
        {
            // Each pass reads MAX(Number) again and renumbers the whole batch as one contiguous
            // block; for example, a maximum of 41 with three rows gives 42, 43 and 44.
            for (var attempt = 1; ; attempt++)
            {
                // An empty table gives null, which becomes 0, so numbering starts at 1.
                var last = await beasContext.ChangeLogs.AsNoTracking().MaxAsync(c => (int?)c.Number, ct) ?? 0;
                var first = last + 1;
                for (var i = 0; i < rows.Count; i++)
                {
                    rows[i].Number = first + i;
                }

                beasContext.ChangeLogs.AddRange(rows);

                try
                {
                    await beasContext.SaveChangesAsync(ct);
                    var numbers = new List<int>();
                    numbers.AddRange(rows.Select(r => r.Number));
                    // The numbers are read back from the saved rows in input order.
                    return new ReadOnlyCollection<int>(numbers);
                }
                catch (DbUpdateException) when (attempt < MaxNumberAttempts)
                {
                    // Rows from a failed save stay tracked as Added; detaching them stops the next
                    // SaveChanges from sending the old numbers again.
                    foreach (var row in rows)
                    {
                        beasContext.Entry(row).State = EntityState.Detached;
                    }

                    // Retries only when another writer now holds part of this block, for example
                    // 42 to 44 for three rows from 42; any other update failure is rethrown at
                    // once.
                    var rangeLast = first + rows.Count - 1;
                    var occupied = await beasContext.ChangeLogs
                        .AsNoTracking()
                        .AnyAsync(c => c.Number >= first && c.Number <= rangeLast, ct);
                    if (!occupied)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Info rows have no field name or old value, and the note is stored in NewValue.
        /// </summary>
        private static ChangeLogDB BuildRow(ChangeLogInfoEntry entry)
        {
            return new ChangeLogDB
            {
                Type = entry.Type,
                Type2 = entry.Type2,
                Identifier1 = entry.Identifier1,
                Identifier2 = entry.Identifier2,
                Identifier3 = entry.Identifier3,
                ChangeType = InfoChangeType,
                FieldName = string.Empty,
                OldValue = string.Empty,
                NewValue = Truncate(entry.Note, NoteMaxLength),
                ChangedTimestamp = DateTime.Now,
                ChangedUser = entry.User,
                Reason = entry.Reason,
                KeyField1 = InfoChangeType,
                BeasVersion = Truncate(AppVersion.Current, VersionMaxLength),
                AppOrigin = WebAppOrigin,
                AppOrigin2 = Truncate(entry.OriginDetail, OriginDetailMaxLength)
            };
        }

        /// <summary>
        /// Change rows copy the caller's change type, field name and key field.
        /// </summary>
        private static ChangeLogDB BuildRow(ChangeLogChangeEntry entry)
        {
            return new ChangeLogDB
            {
                Type = entry.Type,
                Type2 = entry.Type2,
                Identifier1 = entry.Identifier1,
                Identifier2 = entry.Identifier2,
                Identifier3 = entry.Identifier3,
                ChangeType = entry.ChangeType,
                FieldName = entry.FieldName,
                OldValue = Truncate(entry.OldValue, NoteMaxLength),
                NewValue = Truncate(entry.NewValue, NoteMaxLength),
                ChangedTimestamp = DateTime.Now,
                ChangedUser = entry.User,
                Reason = entry.Reason,
                KeyField1 = entry.KeyField1,
                BeasVersion = Truncate(AppVersion.Current, VersionMaxLength),
                AppOrigin = WebAppOrigin,
                AppOrigin2 = Truncate(entry.OriginDetail, OriginDetailMaxLength)
            };
        }

        /// <summary>
        /// Keeps the first maxLength characters, so a 300-character note at limit 255 loses its
        /// last 45; a null value throws.
        /// </summary>
        private static string Truncate(string value, int maxLength)
        {
            return value.Length <= maxLength ? value : value[..maxLength];
        }
    }
}
