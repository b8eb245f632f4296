using System.Text.Json;
using System.Security.Cryptography;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using BeasBusiness.Data;
using BeasBusiness.Models.Audit;
using BeasBusiness.Others.Tenant;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace BeasBusiness.Others.Audit;

/// <summary>
/// Saving and Saved events run per DbContext. Pending entries pass between them through Scratchpad,
/// and the hash chain is serialized per tenant. A failed save leaves its pending entries unwritten.
/// </summary>
public sealed class AuditInterceptor(
    IAuditableEntityRegistry registry,
    IAuditContext auditContext,
    IAuditConfigCache cache,
    TenantProvider tenant) : SaveChangesInterceptor
{
    // One SemaphoreSlim per logical database (tenant). A per-tenant async semaphore
    // serializes the audit chain reads+writes within each logical database without
    // blocking other tenants from proceeding in parallel.
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> ChainLocks =
        new ConcurrentDictionary<string, SemaphoreSlim>(StringComparer.OrdinalIgnoreCase);

    // AsyncLocal flag: set to true while the audit write is running or a Suppress()
    // scope is active, so that nested saves are skipped. AsyncLocal propagates through
    // awaits within the same logical call flow but resets in parallel calls.
    private static readonly AsyncLocal<bool> InAuditWrite = new AsyncLocal<bool>();

    /// <summary>
    /// A null naming policy keeps the CLR property names as the JSON keys. Renaming a property
    /// therefore changes the stored JSON and the hash inputs.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        WriteIndented = false,
        PropertyNamingPolicy = null
    };

    // Per-DbContext scratchpad: holds the pending audit entries collected in
    // SavingChangesAsync until SavedChangesAsync writes the audit logs.
    // ConditionalWeakTable ties the entry list's lifetime to the DbContext, so
    // entries are released when the caller's DbContext is disposed — no memory
    // leak even if SavedChangesAsync is never called (e.g. failed insert).
    private static readonly ConditionalWeakTable<DbContext, List<PendingEntry>> Scratchpad = [];

    internal sealed record PendingEntry(
        string EntityName,
        string Operation,
        EntityEntry Entry,
        Dictionary<string, object>? OldValues,
        Dictionary<string, object?>? NewValues,
        List<string>? ChangedProperties);

    /// <summary>
    /// This restores the previous flag value on dispose rather than clearing it, so nested Suppress
    /// scopes unwind correctly.
    /// </summary>
    public static IDisposable Suppress()
    {
        var prev = InAuditWrite.Value;
        InAuditWrite.Value = true;
        return new SuppressionScope(prev);
    }

    private sealed class SuppressionScope(bool previous) : IDisposable
    {
        public void Dispose() => InAuditWrite.Value = previous;
    }

    public override async ValueTask<InterceptionResult<int>> SavingChangesAsync(
        DbContextEventData eventData,
        InterceptionResult<int> result,
        CancellationToken cancellationToken = default)
    {
        // Skip if we are inside a suppressed scope (nested saves or the audit writes themselves).
        if (InAuditWrite.Value) return result;

        if (eventData.Context is not BeasDbContext db)
            return result;

        // The tenant id picks both the audit config and, later, the per-tenant chain lock.
        var tenantId = tenant.GetTenantId();

        // Read the reason BEFORE any async operations so the AsyncLocal still carries
        // the caller's value.
        var reason = auditContext.GetReason();

        var pending = new List<PendingEntry>();

        // ToList snapshots the entries before the awaited cache lookups, so the change tracker is
        // not enumerated across awaits.
        var entries = db.ChangeTracker
            .Entries()
            .Where(e => e.State == EntityState.Added
                     || e.State == EntityState.Modified
                     || e.State == EntityState.Deleted)
            .ToList();

        foreach (var entry in entries)
        {
            var entityType = entry.Entity.GetType();
            var entityName = registry.TryGetEntityName(entityType);
            if (entityName is null) continue;

            var config = await cache.GetAsync(tenantId, entityName, db, cancellationToken);
            if (!config.IsEnabled) continue;

            var entryData = BuildPending(entry, entityName);

            // Skip no-op UPDATEs: EF Core marks an entry Modified when a tracked property is
            // assigned even if its value is unchanged. BuildPending leaves the collection empty
            // when every change was cosmetic. Skip the audit row when nothing was left to record.
            if (entryData.ChangedProperties is { Count: 0 })
                continue;

            // This check comes after the no-op filter, so a cosmetic-only edit never demands a
            // reason. Throwing here aborts the whole save before anything reaches the database.
            if (config.RequiresReason && string.IsNullOrWhiteSpace(reason))
            {
                throw new AuditReasonRequiredException(
                    entityName,
                    $"A reason is required to modify '{HumanizeEntityName(entityName)}'.");
            }

            pending.Add(entryData);
        }

        // Store pending entries on the DbContext scratchpad.
        if (pending.Count > 0)
            Scratchpad.AddOrUpdate(db, pending);
        else
            _ = Scratchpad.Remove(db);

        return result;
    }

    public override async ValueTask<int> SavedChangesAsync(
        SaveChangesCompletedEventData eventData,
        int result,
        CancellationToken cancellationToken = default)
    {
        if (InAuditWrite.Value) return result;

        if (eventData.Context is not BeasDbContext db) return result;

        if (!Scratchpad.TryGetValue(db, out var pending) || pending is not { Count: > 0 })
            return result;

        // The entry is removed before writing, so a failure inside WriteAuditLogsAsync does not
        // retry these entries on the next save.
        _ = Scratchpad.Remove(db);

        var userCode = auditContext.GetUserCode();
        var userName = auditContext.GetUserName();
        // The reason is read again here, not carried over from SavingChangesAsync. It is the value
        // current when this save completes.
        var reason = auditContext.GetReason();
        var version = auditContext.GetVersion();
        var source = auditContext.GetSource();

        await WriteAuditLogsAsync(db, tenant.GetTenantId(), pending, userCode, userName,
            reason, version, source, cancellationToken);

        return result;
    }

    /// <summary>
    /// A "modification" whose original and current values are the same text apart from
    /// trailing spaces is a cosmetic change, not a business update, even though EF Core
    /// still marks the entry Modified.
    /// </summary>
    internal static bool DiffersOnlyInTextForm(object? original, object? current)
    {
        // Only string or null values qualify. Any other type is a real change.
        if (original is not null and not string) return false;
        if (current is not null and not string) return false;
        var a = (string?)original;
        var b = (string?)current;
        // Identical strings are not "differs only in form". They fall through to the flag check.
        if (string.Equals(a, b, StringComparison.Ordinal)) return false;
        // Example: "ab  " vs "ab" gives true and is skipped. "ab" vs null compares "ab" with ""
        // and gives false, so it is kept.
        return string.Equals((a ?? string.Empty).TrimEnd(), (b ?? string.Empty).TrimEnd(), StringComparison.Ordinal);
    }

    /// <summary>The 0/1 flag a property is stored as, if any.</summary>
    internal static ZeroOneFlagAttribute? ZeroOneFlagOf(PropertyInfo? property)
        => property?.GetCustomAttribute<ZeroOneFlagAttribute>();

    /// <summary>
    /// True when two stored flag values are the same 0/1 state. An absent value on a
    /// flag-marked column persists as <paramref name="nullMeans"/>, so a record that never
    /// stored a value and one storing that other state are the same logical option.
    /// </summary>
    internal static bool SameFlag(object? original, object? current, int nullMeans = 0)
    {
        static long? Normalized(object? value, int empty) => value switch
        {
            int i => i,
            short s => s,
            byte b => b,
            long l => l,
            null => empty, // never stored: the option reads as the other state
            _ => null,     // a non-numeric value is not a flag at all; compare it as written
        };
        var a = Normalized(original, nullMeans);
        var b = Normalized(current, nullMeans);
        // A non-numeric value normalizes to null and never counts as the same flag. Example with
        // nullMeans 0: null vs 0 gives true, null vs 1 gives false.
        return a.HasValue && a == b;
    }

    /// <summary>
    /// Captures what changed on a "Modified" entity as OldValue → NewValue for the ones that
    /// matter: only the entry's actually-modified properties belong in the audit record, and
    /// only those where the stored value really differs (see
    /// <see cref="DiffersOnlyInTextForm"/>).
    /// </summary>
    private static PendingEntry BuildPending(EntityEntry entry, string entityName)
    {
        var operation = entry.State switch
        {
            EntityState.Added => "I",
            EntityState.Modified => "U",
            EntityState.Deleted => "D",
            _ => "?"
        };

        Dictionary<string, object>? oldValues = null;
        Dictionary<string, object?>? newValues = null;
        List<string>? changedProps = null;

        if (entry.State == EntityState.Modified)
        {
            oldValues = [];
            newValues = [];
            changedProps = [];
            foreach (var prop in entry.Properties)
            {
                if (!prop.IsModified) continue;

                var name = prop.Metadata.Name;
                var oldValue = prop.OriginalValue;
                var newValue = prop.CurrentValue;
                if (DiffersOnlyInTextForm(oldValue, newValue)) continue; // padding-only: not a business change

                // Boolean options are stored as 0/1. A value that never reached the column
                // compares unequal to any number, so unticking a box on a record that never
                // stored it looked like a change. On a flag-marked column an empty slot IS the
                // inactive state, so that empty-vs-inactive edit is not an admin action.
                var flag = ZeroOneFlagOf(prop.Metadata.PropertyInfo);
                if (flag is not null && SameFlag(oldValue, newValue, flag.NullMeans)) continue; // 0/1-only: not a business change

                // Only a Modified entry fills ChangedProperties, so an empty list means every
                // modified property was filtered out.
                oldValues[name] = oldValue!;
                newValues[name] = newValue;
                changedProps.Add(name);
            }
        }
        else if (entry.State == EntityState.Added)
        {
            // An insert records every property's current value, including store-generated keys as
            // they stand after the save.
            newValues = entry.Properties.ToDictionary(p => p.Metadata.Name, p => p.CurrentValue);
        }
        else if (entry.State == EntityState.Deleted)
        {
            oldValues = entry.Properties.ToDictionary(p => p.Metadata.Name, p => p.OriginalValue!);
        }

        return new PendingEntry(entityName, operation, entry, oldValues, newValues, changedProps);
    }

    private static async Task WriteAuditLogsAsync(
        BeasDbContext db,
        string tenantId,
        List<PendingEntry> pending,
        string userCode,
        string? userName,
        string? reason,
        string? version,
        string? source,
        CancellationToken ct)
    {
        var chainLock = ChainLocks.GetOrAdd(tenantId, _ => new SemaphoreSlim(1, 1));
        // Serialise the database-level audit chain operations (read last hash + insert)
        // within a shared logical database. Per-tenant locks let different tenants
        // proceed in parallel without blocking each other.
        await chainLock.WaitAsync(ct);
        // Suppress re-entrancy: the SaveChangesAsync below fires Saving/Saved events and
        // would otherwise cause a nested audit write inside the semaphore. The AsyncLocal
        // flag propagates through the await chain so a nested SavingChangesAsync sees it.
        InAuditWrite.Value = true;
        try
        {
            // The name lastHash is misleading: this is the highest sequence number. Reading it and
            // inserting the new rows must stay under the lock, or two writers could reuse the same
            // sequence.
            var lastHash = await db.AuditLogs
                .AsNoTracking()
                .OrderByDescending(a => a.SequenceNumber)
                .Select(a => (long?)a.SequenceNumber)
                .FirstOrDefaultAsync(ct);

            long lastSeq = lastHash ?? 0L;
            // Sequence 0 means an empty log, so the chain starts from the all-zero genesis value,
            // the same text as HashChainHelper.Genesis.
            var previousHash = lastSeq == 0L
                ? "0000000000000000000000000000000000000000000000000000000000000000"
                : await db.AuditLogs.AsNoTracking()
                    .Where(a => a.SequenceNumber == lastSeq)
                    .Select(a => a.Hash)
                    .FirstAsync(ct);

            var entries = new List<AuditLogDB>(pending.Count);
            // A single timestamp is shared by every entry in the batch and is part of each hash.
            var timestamp = DateTime.UtcNow;

            foreach (var pe in pending)
            {
                var key = ExtractKey(pe.Entry);

                string? oldJson = pe.OldValues is null ? null : JsonSerializer.Serialize(pe.OldValues, JsonOpts);
                string? newJson = pe.NewValues is null ? null : JsonSerializer.Serialize(pe.NewValues, JsonOpts);
                string? changedJson = pe.ChangedProperties is null ? null : JsonSerializer.Serialize(pe.ChangedProperties, JsonOpts);

                // Example: lastSeq 41 gives rows 42, 43, and so on. Each row's PreviousHash is the
                // Hash of the row before it.
                var seq = lastSeq + 1L;
                // An empty version is stored as null. The hash treats null and empty alike, so the
                // stored row re-hashes identically.
                var effectiveVersion = string.IsNullOrEmpty(version) ? null : version;

                var hash = HashChainHelper.ComputeHash(
                    sequenceNumber: seq,
                    entityName: pe.EntityName,
                    entityKey: key,
                    operation: pe.Operation,
                    oldValues: oldJson,
                    newValues: newJson,
                    userCode: userCode,
                    timestampUtc: timestamp,
                    reason: reason,
                    version: effectiveVersion,
                    previousHash: previousHash,
                    source: source);

                entries.Add(new AuditLogDB
                {
                    Id = seq,
                    SequenceNumber = seq,
                    EntityName = pe.EntityName,
                    EntityKey = key,
                    Operation = pe.Operation,
                    OldValues = oldJson,
                    NewValues = newJson,
                    ChangedProperties = changedJson,
                    UserCode = userCode,
                    UserName = userName,
                    TimestampUtc = timestamp,
                    Reason = reason,
                    PreviousHash = previousHash,
                    Hash = hash,
                    Version = effectiveVersion,
                    Source = source
                });

                previousHash = hash;
                lastSeq = seq;
            }

            db.AuditLogs.AddRange(entries);
            // This save runs with InAuditWrite set, so the interceptor does not audit the audit
            // rows themselves.
            await db.SaveChangesAsync(ct);
        }
        finally
        {
            // The finally block clears the flag and releases the lock even if the read or insert
            // throws, so a failure cannot block the tenant's chain.
            InAuditWrite.Value = false;
            _ = chainLock.Release();
        }
    }

    // Splits a PascalCase entity name into words for user-facing messages.
    private static string HumanizeEntityName(string name)
        => Regex.Replace(name, "([a-z0-9])([A-Z])", "$1 $2");

    private static string ExtractKey(EntityEntry entry)
    {
        var pk = entry.Metadata.FindPrimaryKey();
        // An entity without a key is recorded with an empty key string.
        if (pk is null || pk.Properties.Count == 0) return "";
        if (pk.Properties.Count == 1)
            return entry.Property(pk.Properties[0].Name).CurrentValue?.ToString() ?? "";

        // A composite key is stored as JSON of name/value pairs in key order.
        var composite = new Dictionary<string, object?>();
        foreach (var prop in pk.Properties)
            composite[prop.Name] = entry.Property(prop.Name).CurrentValue;
        return JsonSerializer.Serialize(composite, JsonOpts);
    }
}
