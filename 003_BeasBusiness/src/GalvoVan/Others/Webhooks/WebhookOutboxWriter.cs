using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.Webhook;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// Turns events into outbox rows (BEASWEB_WEBHOOK_EVENT): one pending row per active subscription whose
/// event types match, with the serialized envelope as payload, saved on the given context.
/// </summary>
public static class WebhookOutboxWriter
{
    /// <summary>camelCase JSON, used for every payload (queued events and pings alike).</summary>
    public static readonly JsonSerializerOptions PayloadJsonOptions = new(JsonSerializerDefaults.Web);

    public static async Task EnqueueAsync(BeasDbContext context, IEnumerable<WebhookOutboxItem> items, CancellationToken cancellationToken = default)
    {
        var subscriptions = await context.WebhookSubscriptions.AsNoTracking()
            .Where(s => s.Active == 1)
            .ToListAsync(cancellationToken);
        if (subscriptions.Count == 0) return;

        var now = DateTime.UtcNow;
        var added = 0;
        foreach (var item in items)
        {
            foreach (var subscription in subscriptions.Where(s => WebhookEventTypes.Matches(s.EventTypes, item.EventType)))
            {
                var id = Guid.NewGuid().ToString();
                var envelope = new WebhookEnvelope(id, item.EventType, now, item.Data);
                context.WebhookEvents.Add(new WebhookEventDB
                {
                    Id = id,
                    SubscriptionId = subscription.Id,
                    EventType = item.EventType,
                    EntityKey = item.EntityKey,
                    Payload = JsonSerializer.Serialize(envelope, PayloadJsonOptions),
                    Status = WebhookEventStatus.Pending,
                    Attempts = 0,
                    NextAttemptAt = now,
                    CreatedAt = now
                });
                added++;
            }
        }
        if (added > 0)
            await context.SaveChangesAsync(cancellationToken);
    }
}
