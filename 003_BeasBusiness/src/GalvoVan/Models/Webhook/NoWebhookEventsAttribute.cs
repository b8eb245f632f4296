namespace BeasBusiness.Models.Webhook;

/// <summary>
/// Marks an entry in the webhook entity registry as reserved for future event types, so the
/// registry can tell a consumer "webhooks are configured for this entity, but
/// Beas does not yet emit events for it" instead of returning an empty list that is
/// indistinguishable from "not webhook-capable at all".
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public sealed class NoWebhookEventsAttribute(string reason) : Attribute
{
    /// <summary>
    /// The text shown to consumers explaining why no events are emitted yet.
    /// </summary>
    public string Reason { get; } = reason;
}
