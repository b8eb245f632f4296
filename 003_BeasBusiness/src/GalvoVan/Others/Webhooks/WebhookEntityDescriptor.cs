namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// One subscribable webhook entity: the OData entity set name that event types are built from
/// ("Items" gives "items.created"). Written from its callers (WebhookEntityRegistry,
/// WebhookEventInterceptor).
/// </summary>
public sealed record WebhookEntityDescriptor(string EntityName);
