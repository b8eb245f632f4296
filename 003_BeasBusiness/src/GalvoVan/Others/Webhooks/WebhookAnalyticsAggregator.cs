/*
 * Builds one analytics DTO in memory from webhook event, delivery and subscription rows that are
 * already loaded. Events give the status counts and daily points, and delivery attempts give the
 * success and failure figures. Per-subscription health comes from two lookups built up front. A
 * delivery attempt reaches a subscription only through its EventId, by way of the SubscriptionId
 * on the matching event row.
 */
using BeasBusiness.Models.Webhook;

namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// Builds the webhook analytics of a window from the rows WebhookAnalyticsService loads: the summary, the
/// status breakdown, events and delivery attempts per day (UTC), the most frequent event types and the health of
/// every subscription. Rates are percentages of the delivery attempts; with no attempts they are 0.
/// </summary>
public static class WebhookAnalyticsAggregator
{
    public static WebhookAnalyticsDto Compose(int days, DateTime startDate, IReadOnlyList<WebhookEventRow> events,
        IReadOnlyList<WebhookDeliveryRow> deliveries, IReadOnlyList<WebhookSubscriptionRow> subscriptions, int topEventTypes = 10)
    {
        // Fixes the order of the breakdown. Each of these three statuses gets a slice, with Count
        // 0 when no event has it.
        var statuses = new[] { WebhookEventStatus.Pending, WebhookEventStatus.Delivered, WebhookEventStatus.DeadLetter };
        // Gives one date per day, from startDate's date through today's UTC date. For example, a
        // startDate three days ago gives Range(0, 4), which is four dates ending today. A
        // startDate two or more days ahead makes the count negative, and Enumerable.Range throws.
        // Rows go into these buckets by the .Date of CreatedAt and RequestedAt as they are stored,
        // with no time zone conversion.
        var dates = Enumerable.Range(0, (DateTime.UtcNow.Date - startDate.Date).Days + 1).Select(d => startDate.Date.AddDays(d)).ToList();
        // Indexing a lookup with a key it does not hold gives an empty sequence, so a subscription
        // with no events still gets a health row with zeros.
        var eventsBySubscription = events.ToLookup(e => e.SubscriptionId);
        // Event Ids must be unique, because ToDictionary throws on a duplicate.
        var subscriptionOfEvent = events.ToDictionary(e => e.Id, e => e.SubscriptionId);
        // A delivery whose event is not among the rows is keyed by the empty string instead of
        // being dropped, so it still counts in the summary and in the daily series.
        var deliveriesBySubscription = deliveries
            .ToLookup(d => subscriptionOfEvent.TryGetValue(d.EventId, out var subscriptionId) ? subscriptionId : "");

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
            StatusBreakdown = statuses.Select(s => new WebhookAnalyticsStatusSliceDto { Status = s, Count = events.Count(e => e.Status == s) }).ToList(),
            EventsOverTime = dates.Select(d => new WebhookAnalyticsTimePointDto { Date = d, Count = events.Count(e => e.CreatedAt.Date == d) }).ToList(),
            DeliveriesOverTime = dates.Select(d => new WebhookAnalyticsDeliveryPointDto
            {
                Date = d,
                Succeeded = deliveries.Count(x => x.RequestedAt.Date == d && x.Success == 1),
                Failed = deliveries.Count(x => x.RequestedAt.Date == d && x.Success != 1),
            }).ToList(),
            TopEventTypes = events.GroupBy(e => e.EventType)
                .Select(g => new WebhookAnalyticsEventTypeDto { EventType = g.Key, Count = g.Count() })
                .OrderByDescending(t => t.Count).ThenBy(t => t.EventType, StringComparer.Ordinal)
                .Take(topEventTypes).ToList(),
            Subscriptions = subscriptions.Select(s =>
            {
                // Materialises each group once. It is counted several times below, and SuccessRate
                // and AverageDuration need a collection with Count.
                var own = eventsBySubscription[s.Id].ToList();
                var attempts = deliveriesBySubscription[s.Id].ToList();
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

    /// <summary>
    /// Only Success == 1 counts as a success. For example, 2 of 3 attempts gives 66.666…, which
    /// rounds to 66.7. An empty list gives 0 instead of dividing by zero.
    /// </summary>
    private static double SuccessRate(IReadOnlyCollection<WebhookDeliveryRow> attempts) =>
        attempts.Count == 0 ? 0 : Math.Round(100.0 * attempts.Count(d => d.Success == 1) / attempts.Count, 1);

    /// <summary>
    /// Gives the mean DurationMs to one decimal; for example, 120 and 135 give 127.5. An empty list
    /// gives 0, because Average would throw on it.
    /// </summary>
    private static double AverageDuration(IReadOnlyCollection<WebhookDeliveryRow> attempts) =>
        attempts.Count == 0 ? 0 : Math.Round(attempts.Average(d => d.DurationMs), 1);
}
