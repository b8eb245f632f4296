/*
 * Declares immutable row records for webhook events, delivery attempts and subscriptions, holding
 * only plain field values.
 */
namespace BeasBusiness.Others.Webhooks;

public sealed record WebhookEventRow(string Id, string SubscriptionId, string EventType, string Status, DateTime CreatedAt);

public sealed record WebhookDeliveryRow(string EventId, DateTime RequestedAt, int Success, int DurationMs);

public sealed record WebhookSubscriptionRow(string Id, string Name, bool Active);
