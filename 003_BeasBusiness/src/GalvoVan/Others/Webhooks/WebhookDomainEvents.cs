using System.Globalization;

namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// Operation events that services publish themselves after a commit, beside the automatic
/// created/updated/deleted events of every entity; they join the subscribable catalog.
/// </summary>
public static class WebhookDomainEvents
{
    public const string WorkOrderClosed = "workorders.closed";
    public const string WorkOrderReopened = "workorders.reopened";

    public static readonly IReadOnlyList<string> All = new[] { WorkOrderClosed, WorkOrderReopened };

    /// <summary>Publishes an operation event of the work order <paramref name="docEntry"/>.</summary>
    public static Task PublishWorkOrderEventAsync(IWebhookEventPublisher publisher, string eventType, int docEntry)
    {
        var key = docEntry.ToString(CultureInfo.InvariantCulture);
        return publisher.PublishAsync(eventType, key, new { DocEntry = docEntry });
    }
}
