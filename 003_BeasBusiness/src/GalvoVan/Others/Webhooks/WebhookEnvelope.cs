namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// Envelope serialized to the webhook channel. One notification per event.
/// </summary>
internal sealed record WebhookEnvelope(string Id, string EventType, DateTime Timestamp, object Data);

/// <summary>
/// Payload of an automatic event raised when an entity is created, updated or deleted.
/// </summary>
public sealed record WebhookEventData(string Entity, string Operation, string Key);
