/*
 * Delivers queued webhook events one company database at a time. DispatchAllTenantsAsync reads the
 * company list and opens a scope per company pointed at that database. It hands that scope's
 * BeasDbContext to DispatchPendingAsync. DispatchPendingAsync takes one batch of due Pending
 * events and sends each through WebhookSender, recording one delivery row per attempt. It then
 * sets each event to Delivered, to DeadLetter, or to a later NextAttemptAt from RetryDelay, and
 * saves the whole batch at once.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// Delivers the outbox: for every company database, sends the pending events that are due, logs each
/// attempt, marks delivered events, and reschedules failed ones with exponential backoff until
/// <see cref="WebhookSettings.MaxAttempts"/> moves them to the dead letter state.
/// </summary>
public class WebhookDispatchOrchestrator(
    IServiceScopeFactory scopeFactory,
    WebhookSender sender,
    IOptions<WebhookSettings> settings,
    ILogger<WebhookDispatchOrchestrator> logger)
{
    /// <summary>
    /// Allows one dispatch run at a time per instance. A second call waits for the first to finish
    /// instead of skipping.
    /// </summary>
    private readonly SemaphoreSlim runLock = new(1, 1);

    public async Task DispatchAllTenantsAsync(CancellationToken cancellationToken)
    {
        // The lock is taken before the try. If cancellation ends the wait, the lock was never
        // acquired, and finally must not release it.
        await runLock.WaitAsync(cancellationToken);
        try
        {
            List<string> companies;
            // The company list is read in its own short scope, which is disposed before any
            // company is processed.
            using (var scope = scopeFactory.CreateScope())
                companies = await scope.ServiceProvider.GetRequiredService<IAuthRepository>().GetCompanyDatabasesAsync(cancellationToken);

            foreach (var company in companies.Where(c => !string.IsNullOrEmpty(c)))
            {
                // A company that fails is logged and skipped, so the remaining companies still
                // run. Cancellation is not caught and ends the whole run, and finally still
                // releases the lock.
                try
                {
                    // A fresh scope per company keeps each tenant override and context apart. The
                    // override is set before BeasDbContext is resolved from the same scope; keep
                    // that order.
                    using var tenantScope = scopeFactory.CreateScope();
                    tenantScope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(company);
                    var context = tenantScope.ServiceProvider.GetRequiredService<BeasDbContext>();
                    await DispatchPendingAsync(context, cancellationToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    logger.LogError(ex, "Webhook dispatch failed for tenant {Tenant}.", company);
                }
            }
        }
        finally
        {
            runLock.Release();
        }
    }

    /// <summary>Sends one batch of due events of one company database; returns how many were delivered.</summary>
    public async Task<int> DispatchPendingAsync(BeasDbContext context, CancellationToken cancellationToken)
    {
        var options = settings.Value;
        var now = DateTime.UtcNow;
        // Takes the oldest due events first, at most BatchSize of them. The rest stay Pending
        // until a later call.
        var due = await context.WebhookEvents
            .Where(e => e.Status == WebhookEventStatus.Pending && e.NextAttemptAt <= now)
            .OrderBy(e => e.NextAttemptAt)
            .Take(options.BatchSize)
            .ToListAsync(cancellationToken);
        if (due.Count == 0) return 0;

        var subscriptionIds = due.Select(e => e.SubscriptionId).Distinct().ToList();
        var subscriptions = await context.WebhookSubscriptions.AsNoTracking()
            .Where(s => subscriptionIds.Contains(s.Id))
            .ToDictionaryAsync(s => s.Id, cancellationToken);

        var delivered = 0;
        foreach (var evt in due)
        {
            // Attempts is incremented before sending, so the first attempt is logged as
            // AttemptNumber 1 and every try, failed or not, counts toward MaxAttempts.
            evt.Attempts++;
            WebhookSendResult result;
            var requestedAt = DateTime.UtcNow;
            // A missing or inactive subscription counts as a failed attempt with no status code
            // and 0 ms. Such events therefore also reach dead letter after MaxAttempts.
            if (subscriptions.TryGetValue(evt.SubscriptionId, out var subscription) && subscription.Active == 1)
                result = await sender.SendAsync(subscription.Url, subscription.Secret, evt.EventType, evt.Id, evt.Payload, cancellationToken);
            else
                result = new WebhookSendResult(false, null, 0, "The subscription is missing or inactive.");

            context.WebhookDeliveries.Add(new WebhookDeliveryDB
            {
                Id = Guid.NewGuid().ToString(),
                EventId = evt.Id,
                AttemptNumber = evt.Attempts,
                RequestedAt = requestedAt,
                StatusCode = result.StatusCode,
                DurationMs = result.DurationMs,
                Error = result.Error,
                Success = result.Success ? 1 : 0
            });

            // For example, with MaxAttempts 5 the fifth failure dead-letters the event. Delivered
            // and DeadLetter events leave Pending, so they are never selected again.
            if (result.Success)
            {
                evt.Status = WebhookEventStatus.Delivered;
                evt.DeliveredAt = DateTime.UtcNow;
                delivered++;
            }
            else if (evt.Attempts >= options.MaxAttempts)
            {
                evt.Status = WebhookEventStatus.DeadLetter;
                logger.LogWarning("Webhook event {EventId} moved to dead letter after {Attempts} attempts.", evt.Id, evt.Attempts);
            }
            else
            {
                evt.NextAttemptAt = DateTime.UtcNow.Add(RetryDelay(evt.Attempts, options));
            }
        }
        // One save covers the whole batch. An exception before this line discards every change, so
        // events already sent in the batch stay Pending with their old attempt count.
        await context.SaveChangesAsync(cancellationToken);
        return delivered;
    }

    /// <summary>BaseDelaySeconds doubled per failed attempt, capped at MaxDelayMinutes.</summary>
    public static TimeSpan RetryDelay(int attempts, WebhookSettings options)
    {
        // For example, with BaseDelaySeconds 30 and MaxDelayMinutes 60: attempt 1 waits 30 s,
        // attempt 2 waits 60 s and attempt 3 waits 120 s. Attempt 8 (30 × 128 = 3840 s) is capped
        // at 3600 s. Math.Max gives attempts 0 the base delay too.
        var seconds = options.BaseDelaySeconds * Math.Pow(2, Math.Max(0, attempts - 1));
        return TimeSpan.FromSeconds(Math.Min(seconds, options.MaxDelayMinutes * 60.0));
    }
}
