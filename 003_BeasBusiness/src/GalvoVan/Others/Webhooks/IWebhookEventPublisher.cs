namespace GalvoVan.Others.Webhooks;

/// <summary>
/// Fan-out point for change notifications.
/// </summary>
public interface IWebhookEventPublisher
{
  /// <summary>
  /// Publishes one event for an entity key with its data.
  /// </summary>
  Task PublishAsync(string eventType, string entityKey, object? data);
}
