using System.Runtime.CompilerServices;
using System.Text.Json;
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// EF Core <see cref="SaveChangesInterceptor"/> that turns persisted entity changes into webhook events
/// queued in the outbox.
///
/// <para>
/// Every change of an exposed entity (see <see cref="WebhookEntityRegistry"/>) produces
/// <c>&lt;entity&gt;.created/updated/deleted</c>. Only <see cref="BeasDbContext"/> saves are observed.
/// </para>
///
/// <para>
/// Events are staged per context in <c>SavingChangesAsync</c> and enqueued only in <c>SavedChangesAsync</c> —
/// after the DB write succeeds — so failed saves emit nothing. The outbox write sets
/// <see cref="InWebhookWrite"/> so its own SaveChanges is not intercepted again.
/// </para>
/// </summary>
public sealed class WebhookEventInterceptor : SaveChangesInterceptor
{
    /// <summary>
    /// AsyncLocal scopes the flag to the current async flow, so the outbox save made from
    /// SavedChangesAsync skips interception while unrelated concurrent saves are still observed.
    /// </summary>
    private static readonly AsyncLocal<bool> InWebhookWrite = new();

    /// <summary>
    /// Until the returned scope is disposed, saves in the current async flow raise no webhook
    /// events; disposing restores the previous value, so nested scopes unwind correctly.
    /// </summary>
    public static IDisposable Suppress()
    {
        var previous = InWebhookWrite.Value;
        InWebhookWrite.Value = true;
        return new SuppressionScope(previous);
    }

    private sealed class SuppressionScope(bool previous) : IDisposable
    {
        public void Dispose() => InWebhookWrite.Value = previous;
    }

    private static readonly JsonSerializerOptions KeyJsonOptions = new()
    {
        WriteIndented = false,
        PropertyNamingPolicy = null
    };

    /// <summary>Events staged for the save currently in flight, keyed by context; persisted only after the DB write succeeds.</summary>
    private static readonly ConditionalWeakTable<DbContext, List<PendingEvent>> Scratchpad = new();

    private readonly IWebhookEntityRegistry registry;
    private readonly ILogger<WebhookEventInterceptor> logger;

    public WebhookEventInterceptor(IWebhookEntityRegistry registry, ILogger<WebhookEventInterceptor> logger)
    {
        this.registry = registry;
        this.logger = logger;
    }

    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(
        DbContextEventData eventData,
        InterceptionResult<int> result,
        CancellationToken cancellationToken = default)
    {
        if (InWebhookWrite.Value)
            return new ValueTask<InterceptionResult<int>>(result);

        if (eventData.Context is not BeasDbContext dbContext)
            return new ValueTask<InterceptionResult<int>>(result);

        var pending = new List<PendingEvent>();

        // Entries must be read before the save, because after a successful save Added and Modified
        // become Unchanged and Deleted entries are detached.
        foreach (var entry in dbContext.ChangeTracker.Entries())
        {
            var operation = entry.State switch
            {
                EntityState.Added    => WebhookEventTypes.Created,
                EntityState.Modified => WebhookEventTypes.Updated,
                EntityState.Deleted  => WebhookEventTypes.Deleted,
                _ => null
            };
            if (operation == null) continue;

            if (!registry.TryGetByClrType(entry.Entity.GetType(), out var descriptor))
                continue;

            pending.Add(new PendingEvent(descriptor!.EntityName, operation, entry));
        }

        if (pending.Count > 0)
            Scratchpad.AddOrUpdate(dbContext, pending);
        else
            Scratchpad.Remove(dbContext);

        return new ValueTask<InterceptionResult<int>>(result);
    }

    public override async ValueTask<int> SavedChangesAsync(
        SaveChangesCompletedEventData eventData,
        int result,
        CancellationToken cancellationToken = default)
    {
        if (InWebhookWrite.Value)
            return result;

        if (eventData.Context is not BeasDbContext dbContext)
            return result;

        if (!Scratchpad.TryGetValue(dbContext, out var events) || events == null || events.Count == 0)
            return result;

        // Take the batch now so it cannot be enqueued twice.
        Scratchpad.Remove(dbContext);

        var items = new List<WebhookOutboxItem>(events.Count);
        foreach (var evt in events)
        {
            // The key is read after the save so that store-generated keys on added rows hold their
            // real value instead of a temporary one.
            var entityKey = ExtractKey(evt.Entry);
            var eventType = evt.EntityName.ToLowerInvariant() + "." + evt.Operation;
            items.Add(new WebhookOutboxItem(eventType, entityKey, new WebhookEventData(evt.EntityName, evt.Operation, entityKey)));
        }

        // The flag must be set before EnqueueAsync calls SaveChanges on this same context,
        // otherwise that save would be staged and enqueued again.
        InWebhookWrite.Value = true;
        try
        {
            await WebhookOutboxWriter.EnqueueAsync(dbContext, items, cancellationToken);
        }
        catch (Exception ex)
        {
            // Never fail the user's save because events could not be recorded.
            logger.LogError(ex, "Failed to enqueue {Count} automatic webhook event(s)", items.Count);
        }
        finally
        {
            InWebhookWrite.Value = false;
        }

        return result;
    }

    /// <summary>
    /// Extracts the primary key from a change-tracked entry. Single PKs compose to their value; composite
    /// PKs become a JSON object (e.g. {"ItemCode":"A0001","Serial":"SN1"}).
    /// </summary>
    private static string ExtractKey(EntityEntry entry)
    {
        var keyProps = entry.Metadata.FindPrimaryKey()?.Properties;
        // Keyless entities get an empty key instead of failing the whole batch.
        if (keyProps == null || keyProps.Count == 0) return "";
        if (keyProps.Count == 1)
        {
            var value = entry.Property(keyProps[0].Name).CurrentValue;
            return value?.ToString() ?? "";
        }

        var dict = new Dictionary<string, object?>();
        foreach (var prop in keyProps)
            dict[prop.Name] = entry.Property(prop.Name).CurrentValue;
        // Property names are kept as declared because the naming policy is null, so the JSON keys
        // match the model property names.
        return System.Text.Json.JsonSerializer.Serialize(dict, KeyJsonOptions);
    }

    private sealed record PendingEvent(string EntityName, string Operation, EntityEntry Entry);
}
