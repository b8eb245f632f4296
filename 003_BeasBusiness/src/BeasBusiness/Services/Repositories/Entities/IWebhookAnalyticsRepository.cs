using System.Threading.Tasks;
using BeasBusiness.Models.Webhook;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Read-only aggregates over webhook tracking data.
    /// </summary>
    public interface IWebhookAnalyticsRepository
    {
        /// <summary>
        /// Aggregate webhook tracking stats over the last <paramref name="days"/> days.
        /// </summary>
        Task<WebhookAnalyticsDto> GetAnalyticsAsync(int days, int topEventTypes = 10);
    }
}
