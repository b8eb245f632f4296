using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.Webhook;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Subscriptions are keyed by a string id.
    /// </summary>
    public interface IWebhookSubscriptionsRepository
    {
        /// <summary>
        /// A composable query over subscriptions.
        /// </summary>
        IQueryable<WebhookSubscriptionDto> Get();

        /// <summary>
        /// Null when the id is unknown.
        /// </summary>
        Task<WebhookSubscriptionDto?> GetByKeyAsync(string id);

        /// <summary>
        /// The current user is passed in for audit fields.
        /// </summary>
        Task<WebhookSubscriptionDto> CreateAsync(WebhookSubscriptionDto dto, string currentUser);

        /// <summary>
        /// The id from the argument selects the subscription to change.
        /// </summary>
        Task<WebhookSubscriptionDto> UpdateAsync(string id, WebhookSubscriptionDto dto, string currentUser);

        /// <summary>
        /// Removes the subscription identified by id.
        /// </summary>
        Task DeleteAsync(string id);

        /// <summary>
        /// Mints a new signing secret.
        /// </summary>
        Task<WebhookSubscriptionDto> RegenerateSecretAsync(string id, string currentUser);

        /// <summary>
        /// Sends one test event to the subscription.
        /// </summary>
        Task<WebhookPingResultDto> PingAsync(string id);

        /// <summary>The catalog of event types a subscription may filter on.</summary>
        IReadOnlyList<string> GetEventTypes();
    }
}
