using BeasBusiness.Models.Webhook;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Contract for webhook subscriptions keyed by string ID. Besides queryable reads and create,
/// update and delete, it can regenerate a subscription's secret and ping one, returning the ping
/// result.
/// </summary>
public interface IWebhookSubscriptionsRepository {
    IQueryable<WebhookSubscriptionDto> Get();
    Task<WebhookSubscriptionDto> GetByKeyAsync(string id);
    Task<WebhookSubscriptionDto> CreateAsync(WebhookSubscriptionDto dto, string currentUser);
    Task<WebhookSubscriptionDto> UpdateAsync(string id, WebhookSubscriptionDto dto, string currentUser);
    Task DeleteAsync(string id);
    Task<WebhookSubscriptionDto> RegenerateSecretAsync(string id, string currentUser);
    Task<WebhookPingResultDto> PingAsync(string id);
    /// <summary>
    /// This is the only member that is synchronous and takes no key; it returns a read-only list of
    /// event type names.
    /// </summary>
    IReadOnlyList<string> GetEventTypes();
}
