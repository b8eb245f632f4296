using BeasBusiness.Models.Webhook;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Contract for webhook events keyed by string ID. It offers queryable events, queryable deliveries
/// for one event, a lookup, and a retry that returns the event.
/// </summary>
public interface IWebhookEventsRepository {
    IQueryable<WebhookEventDto> Get();
    Task<WebhookEventDto> GetByKeyAsync(string id);
    IQueryable<WebhookDeliveryDto> GetDeliveries(string eventId);
    Task<WebhookEventDto> RetryAsync(string id);
}
