using BeasBusiness.Models.Webhook;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Builds webhook analytics over a window of days; topEventTypes defaults to 10.
/// </summary>
public interface IWebhookAnalyticsRepository {
    Task<WebhookAnalyticsDto> GetAnalyticsAsync(int days, int topEventTypes = 10);
}
