using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;


using System.Runtime.CompilerServices;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.Audit;
using BeasBusiness.Others.Tenant;

namespace BeasBusiness.Others.Audit;

/// <summary>
/// EF Core interceptor that writes <see cref="AuditLogDB"/> records linked by a SHA-256
/// hash chain for tamper detection.
///
/// <para>
/// <b>Mechanism:</b> The interceptor captures changed entries in
/// <see cref="SavingChangesAsync"/> (pre-save) and writes audit rows
/// in <see cref="SavedChangesAsync"/> (post-save). Writing after the business-data
/// save avoids EF Core's restriction on saving new entities from within a save interceptor.
/// Only entities known to <see cref="IAuditableEntityRegistry"/> and enabled in the
/// tenant's audit configuration are recorded.
/// </para>
///
/// <para>
/// <b>Chain:</b> <c>PreviousHash</c> is read from the audit row with the highest sequence
/// number. The insert is serialised by <see cref="ChainLock"/> to prevent chain forks
/// under concurrent writes.
/// </para>
///
/// <para>
/// <b>Suppression:</b> <see cref="Suppress"/> returns a disposable scope that disables auditing
/// for bulk migration or import operations.
/// </para>
/// </summary>
public sealed class AuditInterceptor : SaveChangesInterceptor
{
    /// <summary>
    /// A single process-wide gate shared by every tenant and context, so audit inserts from all
    /// requests in this process take turns; it does not coordinate separate processes.
    /// </summary>
    private static readonly SemaphoreSlim ChainLock = new(1, 1);

    /// <summary>
    /// AsyncLocal flag that tracks whether we are currently writing audit rows.
    /// Set to <c>true</c> before the audit-write <c>SaveChangesAsync</c> call
    /// and reset (even on exception) in the <c>finally</c> block, so that any nested
    /// <c>SaveChangesAsync</c> triggered by an action filter or other interceptor
    /// cannot recurse into audit processing.
    /// </summary>
    private static readonly AsyncLocal<bool> InAuditWrite = new();

    /// <summary>
    /// Null naming policy keeps property names exactly as the model declares them, so the stored
    /// JSON and the hashed payload use the same names as EF metadata.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        WriteIndented = false,
        PropertyNamingPolicy = null
    };

    /// <summary>
    /// Pending audit entries captured in the pre-save phase, keyed by the saving context.
    /// </summary>
    private static readonly ConditionalWeakTable<DbContext, List<PendingEntry>> Scratchpad = new();

    /// <summary>
    /// These are injected per interceptor instance, while the lock, flag, options and scratchpad
    /// are static and shared across instances.
    /// </summary>
    private readonly IAuditableEntityRegistry registry;
    private readonly IAuditContext auditContext;
    private readonly IAuditConfigCache cache;
    private readonly TenantProvider tenant;

    public AuditInterceptor(
        IAuditableEntityRegistry registry,
        IAuditContext auditContext,
        IAuditConfigCache cache,
        TenantProvider tenant)
    {
        this.registry = registry;
        this.auditContext = auditContext;
        this.cache = cache;
        this.tenant = tenant;
    }

    /// <summary>
    /// Returns an <see cref="IDisposable"/> that disables audit capture for
    /// <c>SaveChanges</c> calls made while the scope is active.
    ///
    /// <para>Thread safety: the returned scope is bound to the async flow that
    /// called this method (via <see cref="AsyncLocal{T}"/>), so nested calls in the
    /// same flow are suppressed while the scope is active. Disposing restores the
    /// previous state.</para>
    /// </summary>
    public static IDisposable Suppress()
    {
        // The prior value is kept so nested suppression scopes restore correctly instead of always
        // resetting to false.
        var previous = InAuditWrite.Value;
        InAuditWrite.Value = true;
        return new SuppressionScope(previous);
    }

    private sealed class SuppressionScope : IDisposable
    {
        private readonly bool previous;
        public SuppressionScope(bool previous) => this.previous = previous;
        public void Dispose() => AuditInterceptor.InAuditWrite.Value = previous;
    }

    /// <summary>
    /// Pre-save phase. Detects <see cref="EntityState.Added"/>,
    /// <see cref="EntityState.Modified"/>, and <see cref="EntityState.Deleted"/> entries
    /// whose <see cref="Type"/> is in <see cref="IAuditableEntityRegistry"/>,
    /// validates the reason header when required, and queues pending audit entries via
    /// <see cref="Scratchpad"/>. No rows are written to the database here — actual writes
    /// are deferred to <see cref="SavedChangesAsync"/> so that the hash chain is computed
    /// after the business data has been saved.
    /// </summary>
    public override async ValueTask<InterceptionResult<int>> SavingChangesAsync(
        DbContextEventData eventData,
        InterceptionResult<int> result,
        CancellationToken cancellationToken = default)
    {
        // Skips capture both inside a suppression scope and during the interceptor's own audit-row
        // save, which would otherwise audit the audit rows.
        if (InAuditWrite.Value)
            return result;

        // Only this context type exposes AuditLogs and AuditConfigs, so other contexts pass
        // through unaudited.
        if (eventData.Context is not BeasDbContext db)
            return result;

        var tenantId = tenant.GetTenantId();
        // The reason is read once per save; every audited entry in this save shares it.
        var reason = auditContext.GetReason();
        var pending = new List<PendingEntry>();

        // Materialised with ToList so the tracker is not enumerated while awaits run inside the
        // loop.
        var entries = db.ChangeTracker.Entries()
            .Where(e => e.State == EntityState.Added ||
                        e.State == EntityState.Modified ||
                        e.State == EntityState.Deleted)
            .ToList();

        foreach (var entry in entries)
        {
            var runtimeType = entry.Entity.GetType();
            var entityName = registry.TryGetEntityName(runtimeType);
            if (entityName == null)
                continue; // not auditable — skip

            // The first call for a tenant may run a database query on this same context before the
            // business save starts.
            var config = await cache.GetAsync(tenantId, entityName, db, cancellationToken);
            if (!config.IsEnabled)
                continue; // tenant has disabled auditing for this entity

            // Throwing here aborts the whole save, so no business rows and no audit rows are
            // written for any entry in this batch.
            if (config.RequiresReason && string.IsNullOrWhiteSpace(reason))
                throw new AuditReasonRequiredException(
                    entityName,
                    $"A reason is required to modify '{HumanizeEntityName(entityName)}'.");

            // Values must be captured now, because after a successful save EF accepts changes and
            // original values and states are reset.
            pending.Add(BuildPending(entry, entityName));
        }

        // AddOrUpdate replaces any list left by an earlier save that failed before its post-save
        // phase ran, so stale entries are not written later.
        if (pending.Count > 0)
            Scratchpad.AddOrUpdate(db, pending);
        else
            Scratchpad.Remove(db);

        return result;
    }

    /// <summary>
    /// Post-save phase. Retrieves the pending audit entries queued by
    /// <see cref="SavingChangesAsync"/>, looks up the maximum existing
    /// <see cref="AuditLogDB.SequenceNumber"/>, and writes new rows with a valid
    /// hash chain. The chain insert is serialised by <see cref="ChainLock"/> to
    /// prevent concurrent inserts from forking the chain.
    /// </summary>
    public override async ValueTask<int> SavedChangesAsync(
        SaveChangesCompletedEventData eventData,
        int result,
        CancellationToken cancellationToken = default)
    {
        if (InAuditWrite.Value)
            return result;

        if (eventData.Context is not BeasDbContext db)
            return result;

        // Nothing to write when the pre-save phase queued no entries, for example when every
        // changed entity was skipped.
        if (!Scratchpad.TryGetValue(db, out var pending) || pending is null || pending.Count == 0)
            return result;

        // Removed before writing so a failure while writing cannot cause the same entries to be
        // written again on a later save.
        Scratchpad.Remove(db);

        var userCode = auditContext.GetUserCode();
        var userName = auditContext.GetUserName();
        var reason = auditContext.GetReason();
        var version = auditContext.GetVersion();

        // The audit rows go in a second SaveChangesAsync after the business data is already saved;
        // if this write fails, the business changes stay saved without audit rows.
        await WriteAuditLogsAsync(db, pending, userCode, userName, reason, version, cancellationToken);
        return result;
    }

    /// <summary>
    /// Builds a pending audit entry, capturing old/new values and changed properties
    /// from the entry's current state. Does not yet compute the hash — that happens
    /// in the post-save phase when the sequence number is known.
    /// </summary>
    private static PendingEntry BuildPending(EntityEntry entry, string entityName)
    {
        // "?" cannot occur here, because only Added, Modified and Deleted entries reach this
        // method.
        var operation = entry.State switch
        {
            EntityState.Added => "I",
            EntityState.Modified => "U",
            EntityState.Deleted => "D",
            _ => "?"
        };

        Dictionary<string, object?>? oldValues = null;
        Dictionary<string, object?>? newValues = null;
        List<string>? changedProperties = null;

        // Updates record only modified properties, so an update with no modified properties still
        // yields a row with empty value objects.
        if (entry.State == EntityState.Modified)
        {
            oldValues = [];
            newValues = [];
            changedProperties = [];
            foreach (var prop in entry.Properties)
            {
                if (!prop.IsModified)
                    continue;
                oldValues[prop.Metadata.Name] = prop.OriginalValue;
                newValues[prop.Metadata.Name] = prop.CurrentValue;
                changedProperties.Add(prop.Metadata.Name);
            }
        }
        else if (entry.State == EntityState.Added)
        {
            // Insert values are read before the save, so store-generated values such as identity
            // keys are not in NewValues.
            newValues = entry.Properties.ToDictionary(
                p => p.Metadata.Name,
                p => p.CurrentValue);
        }
        else if (entry.State == EntityState.Deleted)
        {
            oldValues = entry.Properties.ToDictionary(
                p => p.Metadata.Name,
                p => p.OriginalValue);
        }

        return new PendingEntry(
            EntityName: entityName,
            Operation: operation,
            Entry: entry,
            OldValues: oldValues,
            NewValues: newValues,
            ChangedProperties: changedProperties);
    }

    /// <summary>
    /// Writes the pending audit entries with a valid hash chain.
    /// Serialised by <see cref="ChainLock"/> to prevent concurrent chain forks.
    /// </summary>
    private static async Task WriteAuditLogsAsync(
        BeasDbContext db,
        List<PendingEntry> pending,
        string userCode,
        string? userName,
        string? reason,
        string? version,
        CancellationToken ct)
    {
        // Held across the read of the last sequence and the insert, so two writers in this process
        // cannot both chain from the same previous row.
        await ChainLock.WaitAsync(ct);
        // Set after acquiring the lock so the audit save below skips both interceptor phases.
        InAuditWrite.Value = true;
        try
        {
            // Cast to long? so an empty table gives null and then 0 instead of throwing.
            var lastSeq = (await db.AuditLogs
                .AsNoTracking()
                .OrderByDescending(a => a.SequenceNumber)
                .Select(a => (long?)a.SequenceNumber)
                .FirstOrDefaultAsync(ct)).GetValueOrDefault();

            long previousSeq;
            string previousHash;
            // A zero last sequence means no rows yet, so the chain starts from the all-zero
            // genesis value and numbering begins at 1.
            if (lastSeq == 0L)
            {
                previousSeq = 0L;
                previousHash = "0000000000000000000000000000000000000000000000000000000000000000";
            }
            else
            {
                var prevHash = await db.AuditLogs
                    .AsNoTracking()
                    .Where(a => a.SequenceNumber == lastSeq)
                    .Select(a => a.Hash)
                    .FirstAsync(ct);

                previousSeq = lastSeq;
                previousHash = prevHash;
            }

            // Build all audit rows with chain
            var auditRows = new List<AuditLogDB>(pending.Count);
            // One timestamp is shared by every row of the batch and is part of each row's hash.
            var now = DateTime.UtcNow;

            foreach (var p in pending)
            {
                // The key is read now, after the business save, so generated keys of inserted
                // entities are filled in.
                var entityKey = ExtractKey(p.Entry);
                var oldValuesJson = p.OldValues is null ? null : JsonSerializer.Serialize(p.OldValues, JsonOpts);
                var newValuesJson = p.NewValues is null ? null : JsonSerializer.Serialize(p.NewValues, JsonOpts);
                var changedPropsJson = p.ChangedProperties is null ? null : JsonSerializer.Serialize(p.ChangedProperties, JsonOpts);

                // Sequence numbers are contiguous: the first new row is last + 1 and each later
                // row adds one, e.g. last 41 gives rows 42, 43, 44.
                var seq = previousSeq + 1;
                var versionVal = string.IsNullOrEmpty(version) ? null : version;
                // Every field saved below, except UserName and ChangedProperties, is part of the
                // hash, so changing any hashed stored value breaks verification from that row
                // onward.
                var hash = HashChainHelper.ComputeHash(seq, p.EntityName, entityKey, p.Operation, oldValuesJson, newValuesJson, userCode, now, reason, versionVal, previousHash);

                // Id is set equal to the sequence number, so the two values must stay in step.
                auditRows.Add(new AuditLogDB
                {
                    Id = seq,
                    SequenceNumber = seq,
                    EntityName = p.EntityName,
                    EntityKey = entityKey,
                    Operation = p.Operation,
                    OldValues = oldValuesJson,
                    NewValues = newValuesJson,
                    ChangedProperties = changedPropsJson,
                    UserCode = userCode,
                    UserName = userName,
                    TimestampUtc = now,
                    Reason = reason,
                    PreviousHash = previousHash,
                    Hash = hash,
                    Version = versionVal,
                });

                // Each row links to the row just built, so a batch forms one unbroken chain
                // segment.
                previousHash = hash;
                previousSeq = seq;
            }

            // Save all audit rows in one batch
            db.AuditLogs.AddRange(auditRows);
            await db.SaveChangesAsync(ct);
        }
        finally
        {
            // Cleared in finally so a failed audit save does not leave the flow suppressed; this
            // also ends any Suppress scope active in this flow.
            InAuditWrite.Value = false;
            ChainLock.Release();
        }
    }

    /// <summary>
    /// Converts a PascalCase entity name to a human-readable label by inserting
    /// a space before each interior digit/uppercase boundary.
    /// e.g. "SalesOrder" → "Sales Order", "Cfl" → "Cfl".
    /// </summary>
    private static string HumanizeEntityName(string name)
    {
        // Only a lowercase letter or digit followed by an uppercase letter is split, so runs of
        // capitals such as "WOStatus" become "WOStatus" rather than "W O Status".
        return System.Text.RegularExpressions.Regex.Replace(name, @"([a-z0-9])([A-Z])", "$1 $2");
    }

    /// <summary>
    /// Extracts the entity's primary key as a compact JSON string.
    /// For simple single-column primary keys this is just the raw key value.
    /// For composite keys it is a JSON object keyed by each column name.
    /// </summary>
    private static string ExtractKey(EntityEntry entry)
    {
        // Keyless entities return an empty key string, which is still hashed and stored.
        var key = entry.Metadata.FindPrimaryKey();
        var keyProps = key?.Properties;
        if (keyProps is null || keyProps.Count == 0)
            return "";

        if (keyProps.Count == 1)
        {
            // A single key is stored as its plain ToString text, e.g. 42 becomes "42", not as
            // JSON.
            var val = entry.Property(keyProps[0].Name).CurrentValue;
            return val?.ToString() ?? "";
        }

        // Composite keys become a JSON object in primary-key property order, e.g.
        // {"DocEntry":5,"LineNum":2}.
        var dict = new Dictionary<string, object?>();
        foreach (var prop in keyProps)
            dict[prop.Name] = entry.Property(prop.Name).CurrentValue;
        return JsonSerializer.Serialize(dict, JsonOpts);
    }

    /// <summary>
    /// A pending audit entry collected during the pre-save phase and written
    /// to <see cref="AuditLogDB"/> during the post-save phase.
    /// <see cref="Entry"/> holds the EF Core <see cref="EntityEntry"/> so that
    /// post-save key values are accessible.
    /// </summary>
    internal sealed record PendingEntry(
        string EntityName,
        string Operation,
        EntityEntry Entry,
        Dictionary<string, object?>? OldValues,
        Dictionary<string, object?>? NewValues,
        List<string>? ChangedProperties);
}
