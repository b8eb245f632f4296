namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// One subscribable entity of the webhook catalog: the OData entity set name its events are named after.
/// </summary>
public sealed record WebhookEntityDescriptor(string EntityName);
