using System.Text.Json;
using BeasBusiness.Others.Shared.Sap;

namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// The Service Layer client the program uses: hands every call to <see cref="SapServiceLayerClient"/> and,
/// after a successful write on a resource the webhook registry knows, publishes its
/// "&lt;entity&gt;.created/updated/deleted" event (the key is the one written in the endpoint, e.g. Orders(12), or
/// for a create the registry entry's key field of the Service Layer's answer or of the body written).
/// </summary>
public class WebhookPublishingSapClient(
    SapServiceLayerClient inner,
    IWebhookEntityRegistry registry,
    IWebhookEventPublisher publisher,
    ILogger<WebhookPublishingSapClient> logger) : ISapServiceLayerClient
{
    public async Task<HttpResponseMessage> PostAsync<T>(string endpoint, T body, string sapSessionId) =>
        await Published(endpoint, WebhookEventTypes.Created, body, await inner.PostAsync(endpoint, body, sapSessionId));

    public async Task<HttpResponseMessage> PatchAsync<T>(string endpoint, T body, string sapSessionId) =>
        await Published(endpoint, WebhookEventTypes.Updated, body, await inner.PatchAsync(endpoint, body, sapSessionId));

    public async Task<HttpResponseMessage> DeleteAsync(string endpoint, string sapSessionId) =>
        await Published<object?>(endpoint, WebhookEventTypes.Deleted, null, await inner.DeleteAsync(endpoint, sapSessionId));

    public async Task<JsonDocument> PostAndReadAsync<T>(string endpoint, T body, string sapSessionId)
    {
        // The inner client throws when the write fails, so reaching here means it was created.
        var created = await inner.PostAndReadAsync(endpoint, body, sapSessionId);
        await PublishAsync(endpoint, WebhookEventTypes.Created, created.RootElement);
        return created;
    }

    public async Task<HttpResponseMessage> PostAsync<T>(string endpoint, T body) =>
        await Published(endpoint, WebhookEventTypes.Created, body, await inner.PostAsync(endpoint, body));

    public async Task<HttpResponseMessage> PatchAsync<T>(string endpoint, T body) =>
        await Published(endpoint, WebhookEventTypes.Updated, body, await inner.PatchAsync(endpoint, body));

    public async Task<HttpResponseMessage> DeleteAsync(string endpoint) =>
        await Published<object?>(endpoint, WebhookEventTypes.Deleted, null, await inner.DeleteAsync(endpoint));

    public async Task<JsonDocument> PostAndReadAsync<T>(string endpoint, T body)
    {
        var created = await inner.PostAndReadAsync(endpoint, body);
        await PublishAsync(endpoint, WebhookEventTypes.Created, created.RootElement);
        return created;
    }

    private async Task<HttpResponseMessage> Published<T>(string endpoint, string verb, T body, HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode) await PublishAsync(endpoint, verb, JsonSerializer.SerializeToElement(body, SapServiceLayerClient.SapJsonOptions));
        return response;
    }

    private async Task PublishAsync(string endpoint, string verb, JsonElement written)
    {
        var (resource, key) = SplitEndpoint(endpoint);
        if (!registry.TryGetBySapResource(resource, out var descriptor) || descriptor == null) return;
        if (key == "" && descriptor.KeyName != null && written.ValueKind == JsonValueKind.Object && written.TryGetProperty(descriptor.KeyName, out var value))
            key = value.ValueKind == JsonValueKind.String ? value.GetString()! : value.GetRawText();
        try
        {
            await publisher.PublishAsync(descriptor.EntityName.ToLowerInvariant() + "." + verb, key,
                new WebhookEventData(descriptor.EntityName, verb, key));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Publishing the webhook event for {Endpoint} failed", endpoint);
        }
    }

    /// <summary>"Orders(12)/Lines" gives ("Orders", "12"); "Items('A1')" gives ("Items", "A1").</summary>
    internal static (string Resource, string Key) SplitEndpoint(string endpoint)
    {
        var path = endpoint.TrimStart('/').Split('?', 2)[0].Split('/', 2)[0];
        var open = path.IndexOf('(');
        if (open < 0) return (path, "");
        var close = path.LastIndexOf(')');
        var key = close > open ? path[(open + 1)..close].Trim('\'') : "";
        return (path[..open], key);
    }
}
