/*
 * Data shapes for a webhook analytics report covering WindowDays days. They hold a summary of
 * event, subscription and delivery counts with a success rate and an average duration, a status
 * breakdown, two date-keyed series (one for events, one for delivery successes and failures), the
 * top event types, and one health row per subscription. The classes hold values only and compute
 * no counts or rates, so whatever fills them decides whether summary totals and series agree.
 * NoWebhookEventsAttribute is a separate marker that carries a reason string.
 */
namespace BeasBusiness.Models.Webhook;

public class WebhookAnalyticsDto
{
    public int WindowDays { get; set; }
    /// <summary>
    /// Summary starts as an empty object and every list as an empty collection, so a new report
    /// serializes zeros and empty arrays instead of nulls.
    /// </summary>
    public WebhookAnalyticsSummaryDto Summary { get; set; } = new();
    public List<WebhookAnalyticsStatusSliceDto> StatusBreakdown { get; set; } = [];
    public List<WebhookAnalyticsTimePointDto> EventsOverTime { get; set; } = [];
    public List<WebhookAnalyticsDeliveryPointDto> DeliveriesOverTime { get; set; } = [];
    public List<WebhookAnalyticsEventTypeDto> TopEventTypes { get; set; } = [];
    public List<WebhookSubscriptionHealthDto> Subscriptions { get; set; } = [];
}

public class WebhookAnalyticsSummaryDto
{
    public int TotalEvents { get; set; }
    public int Pending { get; set; }
    public int Delivered { get; set; }
    public int DeadLetter { get; set; }
    public int TotalSubscriptions { get; set; }
    public int ActiveSubscriptions { get; set; }
    /// <summary>Total dispatch attempts in the window.</summary>
    public int TotalDeliveryAttempts { get; set; }
    /// <summary>Failed dispatch attempts in the window.</summary>
    public int FailedDeliveryAttempts { get; set; }
    public double DeliverySuccessRate { get; set; }
    public double AverageDurationMs { get; set; }
}

public class WebhookAnalyticsStatusSliceDto
{
    public string Status { get; set; } = "";
    public int Count { get; set; }
}

public class WebhookAnalyticsTimePointDto
{
    public DateTime Date { get; set; }
    public int Count { get; set; }
}

public class WebhookAnalyticsDeliveryPointDto
{
    public DateTime Date { get; set; }
    public int Succeeded { get; set; }
    public int Failed { get; set; }
}

public class WebhookAnalyticsEventTypeDto
{
    public string EventType { get; set; } = "";
    public int Count { get; set; }
}

public class WebhookSubscriptionHealthDto
{
    public string SubscriptionId { get; set; } = "";
    public string Name { get; set; } = "";
    public bool Active { get; set; }
    public int TotalEvents { get; set; }
    public int Delivered { get; set; }
    public int Pending { get; set; }
    public int DeadLetter { get; set; }
    public double SuccessRate { get; set; }
    public double AverageDurationMs { get; set; }
    public DateTime? LastEventAt { get; set; }
}

/// <summary>
/// Inherited = false keeps the marker off derived classes, and AllowMultiple = false permits one
/// reason per class.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public sealed class NoWebhookEventsAttribute : Attribute
{
    public string Reason { get; }
    public NoWebhookEventsAttribute(string reason) { Reason = reason; }
}
