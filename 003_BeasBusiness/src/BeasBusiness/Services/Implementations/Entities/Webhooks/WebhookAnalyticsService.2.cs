/*
 * Builds webhook analytics for a recent window of days. It loads three lightweight, untracked row
 * sets: events and deliveries from inside the window, and every subscription. It then hands them
 * to WebhookAnalyticsAggregator.Compose, which produces the returned DTO.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Webhooks
{
    public class WebhookAnalyticsService : IWebhookAnalyticsRepository
    {
        private readonly BeasDbContext beasContext;

        public WebhookAnalyticsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<WebhookAnalyticsDto> GetAnalyticsAsync(int days, int topEventTypes = 10)
        {
            // The window is clamped to 1..365 days. For example, 0 becomes 1 and 500 becomes 365.
            if (days < 1)
                days = 1;
            if (days > 365)
                days = 365;

            // The window starts at UTC midnight `days` days before today. With days = 7 it covers
            // those seven full days plus today so far.
            DateTime startDate = DateTime.UtcNow.Date.AddDays(-days);

            List<WebhookEventRow> events = await beasContext.WebhookEvents
                .AsNoTracking()
                .Where(e => e.CreatedAt >= startDate)
                .Select(e => new WebhookEventRow(e.Id, e.SubscriptionId, e.EventType, e.Status, e.CreatedAt))
                .ToListAsync();

            // Deliveries are filtered by their own RequestedAt rather than by their event, so a
            // delivery inside the window may point to an event created before startDate.
            List<WebhookDeliveryRow> deliveries = await beasContext.WebhookDeliveries
                .AsNoTracking()
                .Where(d => d.RequestedAt >= startDate)
                .Select(d => new WebhookDeliveryRow(d.EventId, d.RequestedAt, d.Success, d.DurationMs))
                .ToListAsync();

            // All subscriptions are loaded, including inactive ones. After the query runs, the
            // integer Active flag is turned into a bool: 1 becomes true and any other value false.
            List<WebhookSubscriptionRow> subscriptions = (await beasContext.WebhookSubscriptions
                    .AsNoTracking()
                    .Select(s => new { s.Id, s.Name, s.Active })
                    .ToListAsync())
                .Select(s => new WebhookSubscriptionRow(s.Id, s.Name, s.Active == 1))
                .ToList();

            return WebhookAnalyticsAggregator.Compose(days, startDate, events, deliveries, subscriptions);
        }
    }
}
