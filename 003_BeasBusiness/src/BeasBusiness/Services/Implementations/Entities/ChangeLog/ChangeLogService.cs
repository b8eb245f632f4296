/*
 * Writes "info" rows to the change log and gives each a sequential Number one above the current
 * maximum. WriteInfoAsync passes a single entry to WriteInfoRangeAsync. On a relational database
 * with no active transaction, WriteInfoRangeAsync opens a serializable one, then hands off to
 * InsertWithNextNumbersAsync. That method reads the maximum, builds a contiguous block of rows
 * with BuildRow and saves them. When saving fails and the chosen numbers now belong to rows
 * written elsewhere, it retries, for up to five attempts in all.
 */
using System.Data;
using BeasBusiness.Data;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace BeasBusiness.Services.Implementations.Entities.ChangeLog;

public class ChangeLogService(BeasDbContext beasContext) : IChangeLogRepository
{
    private const string InfoChangeType="info";
    private const string WebAppOrigin="Web";
    private const int NoteMaxLength=255;
    private const int VersionMaxLength=30;
    private const int OriginDetailMaxLength=100;
    private const int MaxNumberAttempts=5;

    public async Task<int> WriteInfoAsync(ChangeLogInfoEntry entry,CancellationToken ct=default)
    {
        var numbers=await WriteInfoRangeAsync([entry],ct);
        // One entry yields exactly one number, so index 0 always exists here.
        return numbers[0];
    }

    public async Task<IReadOnlyList<int>> WriteInfoRangeAsync(
        IReadOnlyCollection<ChangeLogInfoEntry> entries,CancellationToken ct=default)
    {
        // Empty input returns at once, without opening a transaction or querying.
        if (entries.Count==0)
            return [];

        // MAX(Number)+1 is not atomic between the SELECT and the INSERT, so serialize the
        // whole operation in one transaction. When the caller already holds one, reuse it
        // and leave its lifetime to the caller.
        IDbContextTransaction? transaction=beasContext.Database.IsRelational() && beasContext.Database.CurrentTransaction==null
                                                ? await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable,ct)
                                                : null;
        try
        {
            var numbers=await InsertWithNextNumbersAsync(entries,ct);

            if (transaction!=null)
                await transaction.CommitAsync(ct);

            return numbers;
        }
        finally
        {
            if (transaction!=null)
                await transaction.DisposeAsync();
        }
    }

    private async Task<IReadOnlyList<int>> InsertWithNextNumbersAsync(
        IReadOnlyCollection<ChangeLogInfoEntry> entries,CancellationToken ct)
    {
        // The loop has no exit test. It ends by returning after a successful save, or by
        // rethrowing once the fifth attempt fails, since the catch filter is then false.
        for (var attempt=1; ; attempt++)
        {
            var maxNumber=await beasContext.ChangeLogs.AsNoTracking()
                .MaxAsync(c => (int?)c.Number,ct);
            // An empty table gives a null maximum, so numbering starts at 1. With a maximum of 41
            // and two entries, first is 42 and the rows get 42 and 43.
            var first=(maxNumber ?? 0)+1;

            var rows=entries
                .Select((entry,offset) => BuildRow(entry,first+offset))
                .ToList();

            beasContext.ChangeLogs.AddRange(rows);
            try
            {
                await beasContext.SaveChangesAsync(ct);
                return new List<int>(rows.Select(r => r.Number)).AsReadOnly();
            }
            catch (DbUpdateException) when (attempt<MaxNumberAttempts)
            {
                // Detach the failed rows; retry only if another writer took the same numbers.
                foreach (var row in rows)
                    beasContext.Entry(row).State=EntityState.Detached;

                // Spans the whole block just tried, for example 42 + 2 - 1 = 43.
                var last=first+rows.Count-1;
                var clashed=await beasContext.ChangeLogs.AsNoTracking()
                    .AnyAsync(c => c.Number>=first && c.Number<=last,ct);
                // No row in the range means the save failed for some other reason, so the original
                // exception propagates.
                if (!clashed)
                    throw;
            }
        }
    }

    private static ChangeLogDB BuildRow(ChangeLogInfoEntry entry,int number)
    {
        // ChangedTimestamp uses local time, and KeyField1 repeats the "info" change type.
        return new ChangeLogDB
        {
            Number=number,
            Type=entry.Type,
            Type2=entry.Type2,
            Identifier1=entry.Identifier1,
            Identifier2=entry.Identifier2,
            Identifier3=entry.Identifier3,
            ChangeType=InfoChangeType,
            FieldName=string.Empty,
            OldValue=string.Empty,
            NewValue=Truncate(entry.Note,NoteMaxLength),
            ChangedTimestamp=DateTime.Now,
            ChangedUser=entry.User,
            Reason=string.Empty,
            KeyField1=InfoChangeType,
            BeasVersion=Truncate(AppVersion.Current,VersionMaxLength),
            AppOrigin=WebAppOrigin,
            AppOrigin2=Truncate(entry.OriginDetail,OriginDetailMaxLength)
        };
    }

    // Silent truncation by design: an over-long note or origin detail must never fail a
    // process or roll back its transaction.
    private static string Truncate(string value,int maxLength)
    {
        // For example, a 300-character note keeps only its first 255 characters.
        return value.Length<=maxLength ? value : value[..maxLength];
    }
}
