namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// The set of entities a webhook may trigger on.
/// </summary>
public interface IWebhookEntityRegistry
{
  /// <summary>
  /// The accepted event types.
  /// </summary>
  IReadOnlyList<string> GetCatalog();

  /// <summary>
  /// Tells whether entry names an accepted event type, such as those GetCatalog lists.
  /// </summary>
  bool IsKnownEventType(string entry);

  /// <summary>Descriptor for a CLR type, or false.</summary>
  bool TryGetByClrType(Type dbClrType, out WebhookEntityDescriptor descriptor);

  /// <summary>Descriptor by resource name, or false.</summary>
  bool TryGetBySapResource(string resource, out WebhookEntityDescriptor descriptor);
}
