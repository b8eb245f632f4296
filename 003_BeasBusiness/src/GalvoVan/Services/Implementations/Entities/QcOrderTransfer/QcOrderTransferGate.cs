/*
 * Gives one caller at a time a passage per company database and document entry. TryEnterAsync
 * joins a reference-counted gate, waits on that gate's single-slot semaphore, and returns a
 * disposable whose Dispose frees the slot and leaves the gate. Gates live in a shared dictionary
 * and are removed when their last user leaves. Join and Leave lock the gate itself, so the user
 * count and removal stay consistent.
 */
using System.Collections.Concurrent;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer;

// Serializes the transfer per company database and document entry.
internal static class QcOrderTransferGate
{
    internal static TimeSpan MaxWait { get; set; } = TimeSpan.FromMinutes(2);

    private static readonly ConcurrentDictionary<string, Gate> Gates = new();

    public static async Task<IDisposable?> TryEnterAsync(
        string companyDB,
        int docEntry,
        CancellationToken ct = default)
    {
        var key = Key(companyDB, docEntry);
        var gate = Join(key);
        var entered = false;
        try
        {
            // WaitAsync returns false once MaxWait passes, and a cancelled token throws instead;
            // either way the finally block still leaves the gate.
            entered = await gate.Semaphore.WaitAsync(MaxWait, ct);
        }
        finally
        {
            if (!entered)
                Leave(key, gate);
        }
        return entered ? new Passage(key, gate) : null;
    }

    internal static string Key(string companyDB, int docEntry)
        => $"{companyDB.Trim().ToUpperInvariant()}|{docEntry}";

    internal static bool HasGate(string companyDB, int docEntry)
        => Gates.ContainsKey(Key(companyDB, docEntry));

    private static Gate Join(string key)
    {
        while (true)
        {
            var gate = Gates.GetOrAdd(key, static _ => new Gate());
            lock (gate)
            {
                // GetOrAdd can hand out a gate just before Leave removes it from the dictionary,
                // so a removed gate is skipped and the loop fetches or creates a fresh one.
                if (gate.Removed)
                    continue;
                gate.Users++;
                return gate;
            }
        }
    }

    private static void Leave(string key, Gate gate)
    {
        lock (gate)
        {
            gate.Users--;
            if (gate.Users != 0)
                return;
            gate.Removed = true;
            Gates.TryRemove(new KeyValuePair<string, Gate>(key, gate));
        }
    }

    private sealed class Gate
    {
        public SemaphoreSlim Semaphore { get; } = new(1, 1);
        public int Users { get; set; }
        public bool Removed { get; set; }
    }

    private sealed class Passage : IDisposable
    {
        private readonly string key;
        private Gate? gate;

        public Passage(string key, Gate gate)
        {
            this.key = key;
            this.gate = gate;
        }

        public void Dispose()
        {
            // Exchange makes a second Dispose a no-op, so the slot is released and the user count
            // dropped only once.
            var gate = Interlocked.Exchange(ref this.gate, null);
            if (gate == null)
                return;
            gate.Semaphore.Release();
            Leave(key, gate);
        }
    }
}
