using BeasBusiness.Data;
using BeasBusiness.Models.OverheadCost;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Data.Common;
using IsolationLevel = System.Data.IsolationLevel;

namespace BeasBusiness.Services.Implementations.Entities.OverheadCost;

// Allocation of BuchNrId = MAX(BuchNrId) + 1 is a non-atomic read-then-write. Two
// callers can both read the same MAX and collide as duplicate-key errors. Writes are
// therefore serialised by a process-wide gate and run in a SERIALIZABLE transaction,
// and a lost race is retried.
internal static class OverheadCostKeys
{
    /// <summary>
    /// Counts the first try, so the fifth lost race propagates to the caller.
    /// </summary>
    private const int WriteAttempts = 5;

    // Next key, to be called inside WriteAsync.
    public static async Task<int> NextAsync(BeasDbContext beasContext)
    {
        // MAX over an empty table yields null, null + 1 stays null, and ?? 1 makes the first key
        // 1; with MAX 41 the next key is 42.
        return await beasContext.OverheadCosts.MaxAsync(x => (int?)x.BuchNrId) + 1 ?? 1;
    }

    // Single-writer gate: one process serialises every key write.
    private static readonly SemaphoreSlim WriterGate = new(1, 1);

    // Runs the write under the gate in a SERIALIZABLE transaction (relational DBs only).
    // A lost race discards the tracked changes and retries, up to WriteAttempts times,
    // so the write delegate must allocate its key and apply its changes on each attempt.
    public static async Task<TResult> WriteAsync<TResult>(BeasDbContext beasContext, Func<Task<TResult>> write)
    {
        // Acquired before the try so Release runs only after a successful wait; the gate is not
        // reentrant, so a nested WriteAsync inside write would wait forever.
        await WriterGate.WaitAsync();
        try
        {
            // The loop has no exit test of its own: it ends by returning, or by rethrowing once
            // attempt reaches WriteAttempts and the filter no longer matches.
            for (var attempt = 1; ; attempt++)
            {
                // Each attempt gets its own transaction; disposing it uncommitted after a failure
                // rolls that attempt back.
                await using var transaction = beasContext.Database.IsRelational()
                    ? await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable)
                    : null;
                try
                {
                    var result = await write();
                    if (transaction != null) await transaction.CommitAsync();
                    return result;
                }
                catch (Exception ex) when (IsLostRace(ex) && attempt < WriteAttempts)
                {
                    // Discard the uncommitted changes so the retry starts clean.
                    beasContext.ChangeTracker.Clear();
                }
            }
        }
        finally { WriterGate.Release(); }
    }

    /// <summary>
    /// The bool result exists only to reuse the generic overload and is discarded.
    /// </summary>
    public static Task WriteAsync(BeasDbContext beasContext, Func<Task> write)
        => WriteAsync<bool>(beasContext, async () =>
        {
            await write();
            return true;
        });

    internal static bool IsLostRace(Exception ex)
    {
        // A duplicate-key/serialization error can surface directly as a DbException, as an
        // EF Core DbUpdateException, or wrapped once in an InvalidOperationException.
        if (ex is DbException or DbUpdateException) return true;
        if (ex is InvalidOperationException && ex.InnerException is DbException or DbUpdateException) return true;
        return false;
    }
}
