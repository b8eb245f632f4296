namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// One subscribable entity of the webhook catalog: the OData entity set name its events are named after, and
/// its key property (null when the key has several parts).
/// </summary>
public sealed record WebhookEntityDescriptor(string EntityName, string? KeyName);
