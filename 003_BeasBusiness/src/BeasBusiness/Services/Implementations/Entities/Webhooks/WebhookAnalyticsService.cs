/*
 * Builds webhook analytics for a recent window of days. It loads projected rows for events and
 * deliveries created since a start date, plus every subscription, using three untracked queries,
 * then hands them all to WebhookAnalyticsAggregator.Compose to aggregate in memory. The clamped
 * day count and the derived start date are both passed on to the aggregator.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Webhooks
{
    public class WebhookAnalyticsService(BeasDbContext beasContext) : IWebhookAnalyticsRepository
    {
        private readonly BeasDbContext beasContext = beasContext;

        public async Task<WebhookAnalyticsDto> GetAnalyticsAsync(int days, int topEventTypes = 10)
        {
            // Clamp the window to 1..365 days; for example, days=0 becomes 1 and days=400 becomes
            // 365.
            if (days < 1) days = 1;
            if (days > 365) days = 365;
            // The start is today's midnight UTC minus the window, so days=7 covers the seven
            // previous full days plus today so far.
            var startDate = DateTime.UtcNow.Date.AddDays(-days);

            var events = await beasContext.WebhookEvents
                .AsNoTracking()
                .Where(e => e.CreatedAt >= startDate)
                .Select(e => new WebhookEventRow(e.Id, e.SubscriptionId, e.EventType, e.Status, e.CreatedAt))
                .ToListAsync();

            var deliveries = await beasContext.WebhookDeliveries
                .AsNoTracking()
                .Where(d => d.RequestedAt >= startDate)
                .Select(d => new WebhookDeliveryRow(d.EventId, d.RequestedAt, d.Success, d.DurationMs))
                .ToListAsync();

            var subscriptions = await beasContext.WebhookSubscriptions
                .AsNoTracking()
                .Select(s => new { s.Id, s.Name, s.Active })
                .ToListAsync();

            // The int Active column becomes a bool only after the rows are loaded, and only the
            // value 1 counts as active.
            var subscriptionRows = subscriptions
                .Select(s => new WebhookSubscriptionRow(s.Id, s.Name, s.Active == 1))
                .ToList();

            return WebhookAnalyticsAggregator.Compose(days, startDate, events, deliveries, subscriptionRows, topEventTypes);
        }
    }
}
