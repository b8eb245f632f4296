using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.Webhook;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// The outbound event queue and the per-attempt delivery log.
    /// </summary>
    public interface IWebhookEventsRepository
    {
        /// <summary>
        /// A composable query over queued outbound events.
        /// </summary>
        IQueryable<WebhookEventDto> Get();

        /// <summary>
        /// Event ids are strings; null when the id is unknown.
        /// </summary>
        Task<WebhookEventDto?> GetByKeyAsync(string id);

        /// <summary>
        /// Lists the delivery attempts logged for one event.
        /// </summary>
        IQueryable<WebhookDeliveryDto> GetDeliveries(string eventId);

        /// <summary>
        /// Re-delivers one event.
        /// </summary>
        Task<WebhookEventDto> RetryAsync(string id);
    }
}
