using System.Globalization;

namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// Webhook events of domain operations, beside the "entity.verb" events of entity changes: their
/// names enter the catalog, and the services publish them after the operation has committed.
/// </summary>
public static class WebhookDomainEvents
{
    public const string WorkOrderCreated = "workorders.created";
    public const string WorkOrderClosed = "workorders.closed";
    public const string WorkOrderReopened = "workorders.reopened";

    /// <summary>Every domain operation event, for the catalog.</summary>
    public static IReadOnlyList<string> All { get; } = [WorkOrderCreated, WorkOrderClosed, WorkOrderReopened];

    /// <summary>Publishes a work order event keyed by the work order's DocEntry.</summary>
    public static Task PublishWorkOrderEventAsync(IWebhookEventPublisher publisher, string eventType, int docEntry)
    {
        string key = docEntry.ToString(CultureInfo.InvariantCulture);
        string operation = eventType[(eventType.IndexOf('.') + 1)..];
        return publisher.PublishAsync(eventType, key, new WebhookEventData("WorkOrders", operation, key));
    }
}
