namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// Fan-out point for change notifications.
/// </summary>
public partial interface IWebhookEventPublisher
{
  /// <summary>
  /// Publishes one event for an entity key with its data.
  /// </summary>
  Task PublishAsync(string eventType, string entityKey, object? data);
}
