namespace BeasBusiness.Models.Webhook;

/// <summary>
/// Aggregated delivery analytics over an explicit time window.
/// </summary>
public class WebhookAnalyticsDto
{
    /// <summary>
    /// Length of the analytics window in days. Over-time lists have at most one point per day.
    /// </summary>
    public int WindowDays { get; set; }
    public WebhookAnalyticsSummaryDto Summary { get; set; } = new();

    /// <summary>Current queue/dead-letter snapshot, grouped by status (Pending, Delivered,
    /// DeadLetter).</summary>
    public List<WebhookAnalyticsStatusSliceDto> StatusBreakdown { get; set; } = [];

    /// <summary>Event volume per day.</summary>
    public List<WebhookAnalyticsTimePointDto> EventsOverTime { get; set; } = [];

    /// <summary>Delivery-attempt throughput per day (success/failure split).</summary>
    public List<WebhookAnalyticsDeliveryPointDto> DeliveriesOverTime { get; set; } = [];

    /// <summary>Top event types by volume.</summary>
    public List<WebhookAnalyticsEventTypeDto> TopEventTypes { get; set; } = [];

    /// <summary>Per-subscription health.</summary>
    public List<WebhookSubscriptionHealthDto> Subscriptions { get; set; } = [];
}

public class WebhookAnalyticsSummaryDto
{
    public int TotalEvents { get; set; }
    /// <summary>
    /// Pending, Delivered and DeadLetter count events by status, not delivery attempts. One event
    /// can have several attempts.
    /// </summary>
    public int Pending { get; set; }
    public int Delivered { get; set; }
    public int DeadLetter { get; set; }
    public int TotalSubscriptions { get; set; }
    public int ActiveSubscriptions { get; set; }
    public int TotalDeliveryAttempts { get; set; }
    public int FailedDeliveryAttempts { get; set; }
    /// <summary>Success rate as a percentage (0-100), not a ratio.</summary>
    public double DeliverySuccessRate { get; set; }
    /// <summary>Mean attempt duration (ms).</summary>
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

/// <summary>
/// Succeeded plus Failed is the number of delivery attempts on that day.
/// </summary>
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
    /// <summary>
    /// Holds the 36-character subscription id as text.
    /// </summary>
    public string SubscriptionId { get; set; } = "";
    public string Name { get; set; } = "";
    public bool Active { get; set; }
    public int TotalEvents { get; set; }
    public int Delivered { get; set; }
    public int Pending { get; set; }
    public int DeadLetter { get; set; }
    /// <summary>Success rate as a percentage (0-100).</summary>
    public double SuccessRate { get; set; }
    /// <summary>Mean attempt duration (ms) for this subscription.</summary>
    public double AverageDurationMs { get; set; }
    /// <summary>
    /// Null when the subscription has no events yet.
    /// </summary>
    public DateTime? LastEventAt { get; set; }
}
