namespace BeasBusiness.Others.Webhooks;

/// <summary>Writes queued webhook outbox events (BeasBusiness.Entities.Data.sysWebhookEvent).</summary>
public partial interface IWebhookEventPublisher
{
    /// <summary>
    /// Queue one event in the current unit of work — the change-tracked insert
    /// rides the endpoint's existing <c>SaveChangesAsync</c>, so it commits
    /// atomically with the data change (or not at all).
    /// </summary>
    /// <param name="eventType">The catalog vocabulary entry (e.g. <c>subcontracting.liability</c>).</param>
    /// <param name="entityKey">The registration's keyBuilder value for this entity.</param>
    /// <param name="data">The business payload; serialized camelCase into dat.</param>
    Task PublishAsync(string eventType, string entityKey, object data);
}
