using BeasBusiness.Models.Webhook;

namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// Folds the events, delivery attempts and subscriptions of the analytics window into the
/// dashboard figures. Rates are percentages of delivery attempts that succeeded (0 when there
/// was none); the time series hold one point per day from the window start through today, days
/// without activity included.
/// </summary>
internal static class WebhookAnalyticsAggregator
{
    private const int TopEventTypes = 10;

    public static WebhookAnalyticsDto Compose(int days, DateTime startDate, List<WebhookEventRow> events,
        List<WebhookDeliveryRow> deliveries, List<WebhookSubscriptionRow> subscriptions)
    {
        var dates = Enumerable.Range(0, (DateTime.UtcNow.Date - startDate.Date).Days + 1).Select(d => startDate.Date.AddDays(d)).ToList();
        var subscriptionOfEvent = events.GroupBy(e => e.Id).ToDictionary(g => g.Key, g => g.First().SubscriptionId);

        return new WebhookAnalyticsDto
        {
            WindowDays = days,
            Summary = new WebhookAnalyticsSummaryDto
            {
                TotalEvents = events.Count,
                Pending = events.Count(e => e.Status == WebhookEventStatus.Pending),
                Delivered = events.Count(e => e.Status == WebhookEventStatus.Delivered),
                DeadLetter = events.Count(e => e.Status == WebhookEventStatus.DeadLetter),
                TotalSubscriptions = subscriptions.Count,
                ActiveSubscriptions = subscriptions.Count(s => s.Active),
                TotalDeliveryAttempts = deliveries.Count,
                FailedDeliveryAttempts = deliveries.Count(d => d.Success != 1),
                DeliverySuccessRate = SuccessRate(deliveries),
                AverageDurationMs = AverageDuration(deliveries),
            },
            StatusBreakdown = events.GroupBy(e => e.Status)
                .Select(g => new WebhookAnalyticsStatusSliceDto { Status = g.Key, Count = g.Count() })
                .OrderByDescending(s => s.Count).ThenBy(s => s.Status, StringComparer.Ordinal).ToList(),
            EventsOverTime = dates.Select(d => new WebhookAnalyticsTimePointDto { Date = d, Count = events.Count(e => e.CreatedAt.Date == d) }).ToList(),
            DeliveriesOverTime = dates.Select(d => new WebhookAnalyticsDeliveryPointDto
            {
                Date = d,
                Succeeded = deliveries.Count(x => x.RequestedAt.Date == d && x.Success == 1),
                Failed = deliveries.Count(x => x.RequestedAt.Date == d && x.Success != 1),
            }).ToList(),
            TopEventTypes = events.GroupBy(e => e.EventType)
                .Select(g => new WebhookAnalyticsEventTypeDto { EventType = g.Key, Count = g.Count() })
                .OrderByDescending(t => t.Count).ThenBy(t => t.EventType, StringComparer.Ordinal).Take(TopEventTypes).ToList(),
            Subscriptions = subscriptions.Select(s =>
            {
                var own = events.Where(e => e.SubscriptionId == s.Id).ToList();
                var attempts = deliveries.Where(d => subscriptionOfEvent.GetValueOrDefault(d.EventId) == s.Id).ToList();
                return new WebhookSubscriptionHealthDto
                {
                    SubscriptionId = s.Id,
                    Name = s.Name,
                    Active = s.Active,
                    TotalEvents = own.Count,
                    Delivered = own.Count(e => e.Status == WebhookEventStatus.Delivered),
                    Pending = own.Count(e => e.Status == WebhookEventStatus.Pending),
                    DeadLetter = own.Count(e => e.Status == WebhookEventStatus.DeadLetter),
                    SuccessRate = SuccessRate(attempts),
                    AverageDurationMs = AverageDuration(attempts),
                    LastEventAt = own.Count == 0 ? null : own.Max(e => e.CreatedAt),
                };
            }).ToList(),
        };
    }

    private static double SuccessRate(List<WebhookDeliveryRow> attempts) =>
        attempts.Count == 0 ? 0 : 100.0 * attempts.Count(d => d.Success == 1) / attempts.Count;

    private static double AverageDuration(List<WebhookDeliveryRow> attempts) =>
        attempts.Count == 0 ? 0 : attempts.Average(d => (double)d.DurationMs);
}
