/*
 * Sends POST, PATCH and DELETE requests to the SAP Service Layer through the named "SapSL" HTTP
 * client, with the session id in a B1SESSION header. Public methods take the session id from the
 * caller or resolve it from the current user's claims, then pass a request delegate to
 * ExecuteWithSessionRenewalAsync, which on a 401 forces a session renewal and replays the delegate
 * once with the new id. PATCH and DELETE also go through ExecuteWithRetryAsync, which repeats that
 * whole step on 502, 503 or 504 with a growing delay; POST does not. Every request ends in
 * EnsureSuccess, whose HttpRequestException carries the status code that both wrappers filter on.
 */
using System.Net;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace BeasBusiness.Others.Shared.Sap;

public class SapServiceLayerClient : ISapServiceLayerClient
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly ISessionRenewalService? sessionRenewalService;
    /// <summary>
    /// Counts total attempts, not extra ones: with 3, attempts 1 and 2 may be caught and retried,
    /// and a transient failure on attempt 3 propagates.
    /// </summary>
    private const int MaxTransientRetries = 3;

    // Property names are serialized as declared; null properties are omitted.
    private static readonly JsonSerializerOptions SapJsonOptions = new()
    {
        PropertyNamingPolicy = null,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public SapServiceLayerClient(IHttpClientFactory httpClientFactory, IHttpContextAccessor httpContextAccessor, IServiceProvider serviceProvider)
    {
        this.httpClientFactory = httpClientFactory;
        this.httpContextAccessor = httpContextAccessor;
        // Resolved optionally, so the field is null when the service is not registered; the
        // ambient-session path then fails for users with a SessionId claim, and 401 renewal simply
        // rethrows.
        this.sessionRenewalService = serviceProvider.GetService<ISessionRenewalService>();
    }

    public async Task<HttpResponseMessage> PostAsync<T>(string endpoint, T body)
    {
        string? sapSessionId = await ResolveSapSessionIdAsync();
        // POST gets 401 renewal but no transient-gateway retry.
        return await ExecuteWithSessionRenewalAsync(sapSessionId, sid => PostAsyncInternal(endpoint, body, sid));
    }

    public async Task<HttpResponseMessage> PatchAsync<T>(string endpoint, T body)
    {
        string? sapSessionId = await ResolveSapSessionIdAsync();
        return await ExecuteWithRetryAsync(sapSessionId, sid => PatchAsyncInternal(endpoint, body, sid));
    }

    public async Task<HttpResponseMessage> DeleteAsync(string endpoint)
    {
        string? sapSessionId = await ResolveSapSessionIdAsync();
        return await ExecuteWithRetryAsync(sapSessionId, sid => DeleteAsyncInternal(endpoint, sid));
    }

    public async Task<JsonDocument> PostAndReadAsync<T>(string endpoint, T body)
    {
        HttpResponseMessage response = await PostAsync(endpoint, body);
        // Reached only after EnsureSuccess inside PostAsync has accepted the status; the returned
        // JsonDocument is disposable and belongs to the caller.
        string json = await response.Content.ReadAsStringAsync();
        return JsonDocument.Parse(json);
    }

    // Explicit-session overloads: the caller supplies the SAP session id.
    public async Task<HttpResponseMessage> PostAsync<T>(string endpoint, T body, string sapSessionId)
    {
        return await ExecuteWithSessionRenewalAsync(sapSessionId, sid => PostAsyncInternal(endpoint, body, sid));
    }

    public async Task<HttpResponseMessage> PatchAsync<T>(string endpoint, T body, string sapSessionId)
    {
        return await ExecuteWithRetryAsync(sapSessionId, sid => PatchAsyncInternal(endpoint, body, sid));
    }

    public async Task<HttpResponseMessage> DeleteAsync(string endpoint, string sapSessionId)
    {
        return await ExecuteWithRetryAsync(sapSessionId, sid => DeleteAsyncInternal(endpoint, sid));
    }

    /// <summary>
    /// This overload goes straight to the request, with no session renewal, unlike its
    /// ambient-session counterpart; neither retries on transient gateway errors.
    /// </summary>
    public async Task<JsonDocument> PostAndReadAsync<T>(string endpoint, T body, string sapSessionId)
    {
        HttpClient client = CreateClient(sapSessionId);
        HttpResponseMessage response = await client.PostAsJsonAsync(endpoint, body, SapJsonOptions);
        await EnsureSuccess(response);
        string json = await response.Content.ReadAsStringAsync();
        return JsonDocument.Parse(json);
    }

    // region Private Methods

    private async Task<HttpResponseMessage> PostAsyncInternal<T>(string endpoint, T body, string sapSessionId)
    {
        HttpClient client = CreateClient(sapSessionId);
        HttpResponseMessage response = await client.PostAsJsonAsync(endpoint, body, SapJsonOptions);
        await EnsureSuccess(response);
        return response;
    }

    private async Task<HttpResponseMessage> PatchAsyncInternal<T>(string endpoint, T body, string sapSessionId)
    {
        HttpClient client = CreateClient(sapSessionId);
        HttpResponseMessage response = await client.PatchAsJsonAsync(endpoint, body, SapJsonOptions);
        await EnsureSuccess(response);
        return response;
    }

    private async Task<HttpResponseMessage> DeleteAsyncInternal(string endpoint, string sapSessionId)
    {
        HttpClient client = CreateClient(sapSessionId);
        HttpResponseMessage response = await client.DeleteAsync(endpoint);
        await EnsureSuccess(response);
        return response;
    }

    private async Task<string?> ResolveSapSessionIdAsync()
    {
        // Without a request context no session can be found, so this fails before any HTTP call.
        HttpContext? httpContext = httpContextAccessor.HttpContext
            ?? throw new UnauthorizedAccessException("No HTTP context available.");

        string? appSessionId = httpContext.User.FindFirst("SessionId")?.Value;
        string? companyDb = httpContext.User.FindFirst("CompanyDB")?.Value;

        // Without an application session claim, a SAP session id stored directly as a claim is
        // used as is, with no renewal service involved.
        if (string.IsNullOrEmpty(appSessionId))
        {
            string? cookieSapSessionId = httpContext.User.FindFirst("SapSessionId")?.Value;
            if (!string.IsNullOrEmpty(cookieSapSessionId))
            {
                return cookieSapSessionId;
            }
            throw new UnauthorizedAccessException("No session available.");
        }

        if (sessionRenewalService == null)
        {
            throw new InvalidOperationException("Session renewal service not available.");
        }

        // The renewal service may return a cached SAP session or a new one.
        return await sessionRenewalService.GetOrRenewSapSessionAsync(appSessionId, companyDb ?? "");
    }

    /// <summary>
    /// Each attempt starts again from the session id given here, not from one renewed during an
    /// earlier attempt. Example: 502 on attempt 1 waits 500 ms, 503 on attempt 2 waits 1000 ms, and
    /// a third 502 is thrown to the caller.
    /// </summary>
    private async Task<HttpResponseMessage> ExecuteWithRetryAsync(string? sapSessionId, Func<string, Task<HttpResponseMessage>> operation)
    {
        for (int attempt = 1; ; attempt++)
        {
            try
            {
                return await ExecuteWithSessionRenewalAsync(sapSessionId, operation);
            }
            catch (HttpRequestException ex) when (attempt < MaxTransientRetries && IsTransientGatewayStatus(ex.StatusCode))
            {
                await Task.Delay(TimeSpan.FromMilliseconds(500 * attempt));
            }
        }
    }

    private static readonly HttpStatusCode[] TransientGatewayStatusCodes =
    {
        HttpStatusCode.BadGateway,
        HttpStatusCode.ServiceUnavailable,
        HttpStatusCode.GatewayTimeout
    };

    /// <summary>
    /// A null status code, as when no response was received, never counts as transient, so such
    /// failures are not retried.
    /// </summary>
    private static bool IsTransientGatewayStatus(HttpStatusCode? statusCode) =>
        statusCode is { } code && Array.IndexOf(TransientGatewayStatusCodes, code) >= 0;

    /// <summary>
    /// Catches only 401 from the first call; any failure of the replayed call propagates unchanged.
    /// </summary>
    private async Task<HttpResponseMessage> ExecuteWithSessionRenewalAsync(string? sapSessionId, Func<string, Task<HttpResponseMessage>> operation)
    {
        try
        {
            return await operation(sapSessionId!);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            // Session might have expired - force renewal and retry once
            HttpContext? httpContext = httpContextAccessor.HttpContext;
            string? appSessionId = httpContext?.User.FindFirst("SessionId")?.Value;
            string? companyDb = httpContext?.User.FindFirst("CompanyDB")?.Value;

            // Renewal needs the application session claim and the service; with either missing,
            // the original 401 is rethrown.
            if (string.IsNullOrEmpty(appSessionId) || sessionRenewalService == null)
            {
                throw;
            }

            string newSapSessionId = await sessionRenewalService.ForceRenewSapSessionAsync(appSessionId, companyDb ?? "");
            // When forced renewal yields the id that just failed, replaying would only fail again,
            // so the original 401 is rethrown.
            if (newSapSessionId == sapSessionId)
            {
                throw;
            }

            return await operation(newSapSessionId);
        }
    }

    private HttpClient CreateClient(string sapSessionId)
    {
        // A fresh client comes from the factory on each request, so the session header added next
        // applies only to this request's client.
        HttpClient client = httpClientFactory.CreateClient("SapSL");
        client.DefaultRequestHeaders.Add("B1SESSION", sapSessionId);
        return client;
    }

    /// <summary>
    /// The exception carries the response status code, which the 401 renewal and transient-retry
    /// filters read.
    /// </summary>
    private static async Task EnsureSuccess(HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode)
            return;

        string responseContent = await response.Content.ReadAsStringAsync();
        // Fallback text keeps at most 500 characters of the body; a 1,200-character body
        // contributes only its first 500.
        string errorMessage = $"SAP Service Layer request failed ({(int)response.StatusCode}). Response: {(responseContent.Length > 500 ? responseContent.Substring(0, 500) : responseContent)}";

        // Empty or non-JSON bodies make Parse throw JsonException, which the catch below absorbs.
        try
        {
            using JsonDocument doc = JsonDocument.Parse(responseContent);
            if (doc.RootElement.TryGetProperty("error", out JsonElement error) &&
                error.TryGetProperty("message", out JsonElement message))
            {
                // SAP returns message as either "message": "text" or "message": { "value": "text" }
                string? messageText = message.ValueKind == JsonValueKind.Object
                    ? message.TryGetProperty("value", out JsonElement val) ? val.GetString() : null
                    : message.GetString();
                // A blank SAP message keeps the status-and-preview text instead.
                errorMessage = string.IsNullOrWhiteSpace(messageText) ? errorMessage : messageText;
            }
        }
        catch (JsonException)
        {
            // Keep response preview fallback message if it's not valid SAP JSON.
        }

        throw new HttpRequestException(errorMessage, null, response.StatusCode);
    }
}
