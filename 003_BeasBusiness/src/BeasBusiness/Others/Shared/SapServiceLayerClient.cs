/*
 * Sends POST, PATCH and DELETE requests with JSON bodies to the SAP Service Layer through the
 * named HttpClient "SapSL", with the session id in a B1SESSION header. Overloads without a session
 * id take it from the current user's claims through ResolveSapSessionIdAsync, and the other
 * overloads use the id they are given. Each Internal method calls EnsureSuccess, which turns a
 * non-success status into an HttpRequestException that carries the status code.
 * ExecuteWithRetryAsync catches the 401 case, forces a session renewal and repeats the call once.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace BeasBusiness.Others.Shared;

public class SapServiceLayerClient : ISapServiceLayerClient
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly IHttpContextAccessor httpContextAccessor;
    /// <summary>
    /// Resolved with GetService, so it is null when no ISessionRenewalService is registered. In
    /// that case claim-based resolution throws InvalidOperationException and the 401 retry is
    /// skipped.
    /// </summary>
    private readonly ISessionRenewalService? sessionRenewalService;

    public SapServiceLayerClient(
        IHttpClientFactory httpClientFactory,
        IHttpContextAccessor httpContextAccessor,
        IServiceProvider serviceProvider)
    {
        this.httpClientFactory = httpClientFactory;
        this.httpContextAccessor = httpContextAccessor;
        this.sessionRenewalService = serviceProvider.GetService<ISessionRenewalService>();
    }

    public async Task<HttpResponseMessage> PostAsync<T>(string endpoint, T body)
    {
        var sapSessionId = await ResolveSapSessionIdAsync();
        return await ExecuteWithRetryAsync(sapSessionId, (sid) => PostAsyncInternal(endpoint, body, sid));
    }

    public async Task<HttpResponseMessage> PatchAsync<T>(string endpoint, T body)
    {
        var sapSessionId = await ResolveSapSessionIdAsync();
        return await ExecuteWithRetryAsync(sapSessionId, (sid) => PatchAsyncInternal(endpoint, body, sid));
    }

    public async Task<HttpResponseMessage> DeleteAsync(string endpoint)
    {
        var sapSessionId = await ResolveSapSessionIdAsync();
        return await ExecuteWithRetryAsync(sapSessionId, (sid) => DeleteAsyncInternal(endpoint, sid));
    }

    public async Task<JsonDocument> PostAndReadAsync<T>(string endpoint, T body)
    {
        var sapSessionId = await ResolveSapSessionIdAsync();
        var response = await ExecuteWithRetryAsync(sapSessionId, (sid) => PostAsyncInternal(endpoint, body, sid));
        // The returned JsonDocument is IDisposable and belongs to the caller. An empty or non-JSON
        // success body makes JsonDocument.Parse throw a JsonException.
        var content = await response.Content.ReadAsStringAsync();
        return JsonDocument.Parse(content);
    }

    /// <summary>
    /// The given id is used only for the first attempt. A retry after a 401 still reads the
    /// SessionId claim from the current HttpContext, so without that claim the 401 exception is
    /// rethrown unchanged.
    /// </summary>
    public async Task<HttpResponseMessage> PostAsync<T>(string endpoint, T body, string sapSessionId)
    {
        return await ExecuteWithRetryAsync(sapSessionId, (sid) => PostAsyncInternal(endpoint, body, sid));
    }

    public async Task<HttpResponseMessage> PatchAsync<T>(string endpoint, T body, string sapSessionId)
    {
        return await ExecuteWithRetryAsync(sapSessionId, (sid) => PatchAsyncInternal(endpoint, body, sid));
    }

    public async Task<HttpResponseMessage> DeleteAsync(string endpoint, string sapSessionId)
    {
        return await ExecuteWithRetryAsync(sapSessionId, (sid) => DeleteAsyncInternal(endpoint, sid));
    }

    /// <summary>
    /// Calls the client directly instead of going through ExecuteWithRetryAsync, so a 401 here is
    /// thrown without any session renewal.
    /// </summary>
    public async Task<JsonDocument> PostAndReadAsync<T>(string endpoint, T body, string sapSessionId)
    {
        var client = CreateClient(sapSessionId);
        var response = await client.PostAsJsonAsync(endpoint, body, SapJsonOptions);
        await EnsureSuccess(response);
        var content = await response.Content.ReadAsStringAsync();
        return JsonDocument.Parse(content);
    }

    private async Task<HttpResponseMessage> PostAsyncInternal<T>(string endpoint, T body, string sapSessionId)
    {
        var client = CreateClient(sapSessionId);
        var response = await client.PostAsJsonAsync(endpoint, body, SapJsonOptions);
        await EnsureSuccess(response);
        return response;
    }

    private async Task<HttpResponseMessage> PatchAsyncInternal<T>(string endpoint, T body, string sapSessionId)
    {
        var client = CreateClient(sapSessionId);
        var response = await client.PatchAsJsonAsync(endpoint, body, SapJsonOptions);
        await EnsureSuccess(response);
        return response;
    }

    private async Task<HttpResponseMessage> DeleteAsyncInternal(string endpoint, string sapSessionId)
    {
        var client = CreateClient(sapSessionId);
        var response = await client.DeleteAsync(endpoint);
        await EnsureSuccess(response);
        return response;
    }

    /// <summary>
    /// Resolution order: a SessionId claim goes through the renewal service together with the
    /// CompanyDB claim, which becomes an empty string when absent. Without a SessionId claim, a
    /// SapSessionId claim is returned as it is. With neither claim, or with no HttpContext, it
    /// throws UnauthorizedAccessException.
    /// </summary>
    private async Task<string> ResolveSapSessionIdAsync()
    {
        var httpContext = httpContextAccessor.HttpContext
            ?? throw new UnauthorizedAccessException("No HTTP context available.");

        var sessionId = httpContext.User.FindFirst("SessionId")?.Value;
        var companyDB = httpContext.User.FindFirst("CompanyDB")?.Value;

        // If no SessionId claim, fall back to a SAP session id claim
        if (string.IsNullOrEmpty(sessionId))
        {
            var sapSessionId = httpContext.User.FindFirst("SapSessionId")?.Value;
            if (!string.IsNullOrEmpty(sapSessionId))
                return sapSessionId;

            throw new UnauthorizedAccessException("No session available.");
        }

        if (sessionRenewalService == null)
            throw new InvalidOperationException("Session renewal service not available.");

        return await sessionRenewalService.GetOrRenewSapSessionAsync(sessionId, companyDB ?? "");
    }

    /// <summary>
    /// Retries at most once. For example, a call with "A" fails with 401, ForceRenewSapSessionAsync
    /// returns "B", and the call is repeated with "B"; a second 401 then propagates. If renewal
    /// returns "A" again, the original exception is rethrown. Other status codes are not caught
    /// here.
    /// </summary>
    private async Task<HttpResponseMessage> ExecuteWithRetryAsync(string sapSessionId, Func<string, Task<HttpResponseMessage>> operation)
    {
        try
        {
            return await operation(sapSessionId);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            // SAP returned 401 - session was revoked. Force renew and retry once.
            var httpContext = httpContextAccessor.HttpContext;
            var sessionId = httpContext?.User.FindFirst("SessionId")?.Value;
            var companyDB = httpContext?.User.FindFirst("CompanyDB")?.Value;

            if (string.IsNullOrEmpty(sessionId) || sessionRenewalService == null)
                throw;

            var newSapSessionId = await sessionRenewalService.ForceRenewSapSessionAsync(sessionId, companyDB ?? "");

            // If renewal produced the same ID, there's no point retrying
            if (newSapSessionId == sapSessionId)
                throw;

            return await operation(newSapSessionId);
        }
    }

    private HttpClient CreateClient(string sapSessionId)
    {
        // The factory returns a new client on each call, so the B1SESSION header added to its
        // DefaultRequestHeaders stays on that one instance.
        var client = httpClientFactory.CreateClient("SapSL");
        client.DefaultRequestHeaders.Add("B1SESSION", sapSessionId);
        return client;
    }

    /// <summary>
    /// A null naming policy writes property names exactly as declared, and null properties are left
    /// out of every POST and PATCH body.
    /// </summary>
    private static readonly JsonSerializerOptions SapJsonOptions = new()
    {
        PropertyNamingPolicy = null, // Preserve PascalCase for SAP
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    private static async Task EnsureSuccess(HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
        {
            var body = await response.Content.ReadAsStringAsync();

            // Parse SAP error details
            var errorMessage = $"SAP Service Layer request failed ({(int)response.StatusCode}). Response: {(body.Length > 500 ? body[..500] : body)}";

            try
            {
                using var json = JsonDocument.Parse(body);
                if (json.RootElement.TryGetProperty("error", out var error))
                {
                    if (error.TryGetProperty("message", out var message) &&
                        message.TryGetProperty("value", out var msgValue))
                    {
                        errorMessage = msgValue.GetString() ?? errorMessage;
                    }
                }
            }
            catch { }

            // Passing StatusCode here lets the filter in ExecuteWithRetryAsync recognise a 401.
            throw new HttpRequestException(errorMessage, null, response.StatusCode);
        }
    }
}
