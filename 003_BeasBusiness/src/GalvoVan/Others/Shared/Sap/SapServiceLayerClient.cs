using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using BeasBusiness.Others.Auth;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace BeasBusiness.Others.Shared.Sap;

/// <summary>
/// Executes Service Layer requests under the session this request is bound to.
/// Sessionless calls resolve the session from the authenticated request context; an explicit
/// session is used as given.
/// </summary>
public class SapServiceLayerClient : ISapServiceLayerClient
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly ISessionRenewalService? sessionRenewalService;
    private const int MaxTransientRetries = 3;

    public SapServiceLayerClient(
        IHttpClientFactory httpClientFactory,
        IHttpContextAccessor httpContextAccessor,
        IServiceProvider serviceProvider)
    {
        this.httpClientFactory = httpClientFactory;
        this.httpContextAccessor = httpContextAccessor;
        sessionRenewalService = serviceProvider.GetService<ISessionRenewalService>();
    }

    /// <summary>
    /// Sessionless variants: the session is taken from the authenticated request context.
    /// </summary>
    public async Task<HttpResponseMessage> PostAsync<T>(string endpoint, T body)
    {
        var sapSessionId = await ResolveSapSessionIdAsync();
        return await ExecuteWithRetryAsync(sapSessionId, sid => PostAsyncInternal(endpoint, body, sid), idempotent: false);
    }

    public async Task<HttpResponseMessage> PatchAsync<T>(string endpoint, T body)
    {
        var sapSessionId = await ResolveSapSessionIdAsync();
        return await ExecuteWithRetryAsync(sapSessionId, sid => PatchAsyncInternal(endpoint, body, sid), idempotent: true);
    }

    public async Task<HttpResponseMessage> DeleteAsync(string endpoint)
    {
        var sapSessionId = await ResolveSapSessionIdAsync();
        return await ExecuteWithRetryAsync(sapSessionId, sid => DeleteAsyncInternal(endpoint, sid), idempotent: true);
    }

    public async Task<JsonDocument> PostAndReadAsync<T>(string endpoint, T body)
    {
        var sapSessionId = await ResolveSapSessionIdAsync();
        var response = await ExecuteWithRetryAsync(sapSessionId, sid => PostAsyncInternal(endpoint, body, sid), idempotent: false);
        // The response body is read after the retry loop, so only the final successful response is
        // parsed.
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync());
    }

    public async Task<HttpResponseMessage> PostAsync<T>(string endpoint, T body, string? sapSessionId)
    {
        var sid = await OrResolvedAsync(sapSessionId);
        return await ExecuteWithRetryAsync(sid, s => PostAsyncInternal(endpoint, body, s), idempotent: false);
    }

    public async Task<HttpResponseMessage> PatchAsync<T>(string endpoint, T body, string? sapSessionId)
    {
        var sid = await OrResolvedAsync(sapSessionId);
        return await ExecuteWithRetryAsync(sid, s => PatchAsyncInternal(endpoint, body, s), idempotent: true);
    }

    public async Task<HttpResponseMessage> DeleteAsync(string endpoint, string? sapSessionId)
    {
        var sid = await OrResolvedAsync(sapSessionId);
        return await ExecuteWithRetryAsync(sid, s => DeleteAsyncInternal(endpoint, s), idempotent: true);
    }

    /// <summary>
    /// Unlike the sessionless overload, this variant calls the service once with no transient retry
    /// and no 401 renewal.
    /// </summary>
    public async Task<JsonDocument> PostAndReadAsync<T>(string endpoint, T body, string? sapSessionId)
    {
        var sid = await OrResolvedAsync(sapSessionId);
        var client = CreateClient(sid);
        var response = await client.PostAsJsonAsync(endpoint, body, SapJsonOptions);
        await EnsureSuccess(response);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync());
    }

    private async Task<HttpResponseMessage> PostAsyncInternal<T>(string endpoint, T body, string? sapSessionId)
    {
        var client = CreateClient(sapSessionId);
        var response = await client.PostAsJsonAsync(endpoint, body, SapJsonOptions);
        await EnsureSuccess(response);
        return response;
    }

    private async Task<HttpResponseMessage> PatchAsyncInternal<T>(string endpoint, T body, string? sapSessionId)
    {
        var client = CreateClient(sapSessionId);
        var response = await client.PatchAsJsonAsync(endpoint, body, SapJsonOptions);
        await EnsureSuccess(response);
        return response;
    }

    // DELETE is idempotent, so the transient-failure retries apply here too.
    private async Task<HttpResponseMessage> DeleteAsyncInternal(string endpoint, string? sapSessionId)
    {
        var client = CreateClient(sapSessionId);
        var response = await client.DeleteAsync(endpoint);
        await EnsureSuccess(response);
        return response;
    }

    /// <summary>
    /// An explicit session is used as-is. When none is given and the caller has a portal
    /// session, the session is resolved from the request.
    /// </summary>
    private async Task<string?> OrResolvedAsync(string? sapSessionId)
    {
        // The explicit session is kept when given; with neither an explicit session nor a portal
        // session, the token's own SapSessionId is used, or null is passed through when it is
        // missing rather than resolving, which would throw.
        if (!string.IsNullOrEmpty(sapSessionId) || string.IsNullOrEmpty(
                httpContextAccessor.HttpContext?.User.FindFirst("SessionId")?.Value))
        {
            return string.IsNullOrEmpty(sapSessionId)
                ? httpContextAccessor.HttpContext?.User.FindFirst("SapSessionId")?.Value ?? sapSessionId
                : sapSessionId;
        }
        return await ResolveSapSessionIdAsync();
    }

    private async Task<string?> ResolveSapSessionIdAsync()
    {
        var httpContext = httpContextAccessor.HttpContext;
        if (httpContext == null)
            throw new UnauthorizedAccessException("No HTTP context available.");

        var portalSessionId = httpContext.User.FindFirst("SessionId")?.Value;
        var companyDb = httpContext.User.FindFirst("CompanyDB")?.Value;

        // Without a portal session the token's own SapSessionId is used as is; with a portal
        // session the renewal service decides which session to use.
        if (string.IsNullOrEmpty(portalSessionId))
        {
            var sessionFromToken = httpContext.User.FindFirst("SapSessionId")?.Value;
            if (!string.IsNullOrEmpty(sessionFromToken))
                return sessionFromToken;

            throw new UnauthorizedAccessException("No session available.");
        }

        if (sessionRenewalService == null)
            throw new InvalidOperationException("Session renewal service not available.");

        // A missing CompanyDB claim is passed as an empty string.
        return await sessionRenewalService.GetOrRenewSapSessionAsync(portalSessionId, companyDb ?? "");
    }

    /// <summary>
    /// Transient gateway-level failures worth retrying (an overloaded or restarting SAP
    /// instance). Deterministic statuses (404/400/401/403/409 and other 5xx server errors)
    /// are excluded: retrying those only adds latency.
    /// </summary>
    private static readonly HttpStatusCode[] TransientGatewayStatusCodes =
    [
        HttpStatusCode.BadGateway,
        HttpStatusCode.ServiceUnavailable,
        HttpStatusCode.GatewayTimeout
    ];

    /// <summary>
    /// A null naming policy keeps C# property names exactly, and null properties are omitted, so a
    /// PATCH leaves fields that are not set unchanged.
    /// </summary>
    internal static readonly JsonSerializerOptions SapJsonOptions = new()
    {
        PropertyNamingPolicy = null,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Only 502, 503 and 504 qualify. A non-idempotent POST retries only on 503, where the gateway
    /// has presumably not forwarded the request, so a 502 or 504 after a possibly applied create is
    /// not resent.
    /// </summary>
    internal static bool IsRetryable(HttpStatusCode? status, bool idempotent)
        => status.HasValue
           && Array.IndexOf(TransientGatewayStatusCodes, status.Value) >= 0
           && (idempotent || status.Value == HttpStatusCode.ServiceUnavailable);

    private async Task<HttpResponseMessage> ExecuteWithRetryAsync(
        string? sapSessionId,
        Func<string?, Task<HttpResponseMessage>> operation,
        bool idempotent = true)
    {
        var attempt = 0;
        while (true)
        {
            try
            {
                // Each attempt includes its own 401 renewal, so a renewed session is not carried
                // into later retries; every retry starts from the original session.
                return await ExecuteWithSessionRenewalAsync(sapSessionId, operation);
            }
            catch (HttpRequestException httpEx) when (attempt < MaxTransientRetries && IsRetryable(httpEx.StatusCode, idempotent))
            {
                attempt++;
                // Backoff doubles per attempt: 200, 400, then 800 ms, after which the third
                // failure escapes the filter and is rethrown.
                await Task.Delay(200 * (1 << (attempt - 1)));
            }
        }
    }

    /// <summary>
    /// One renew-and-retry for 401; when no renewal is possible or it yields the same
    /// session, the error is rethrown.
    /// </summary>
    private async Task<HttpResponseMessage> ExecuteWithSessionRenewalAsync(
        string? sapSessionId,
        Func<string?, Task<HttpResponseMessage>> operation)
    {
        try
        {
            return await operation(sapSessionId);
        }
        catch (HttpRequestException httpEx) when (httpEx.StatusCode == HttpStatusCode.Unauthorized)
        {
            var httpContext = httpContextAccessor.HttpContext;
            var portalSessionId = httpContext?.User.FindFirst("SessionId")?.Value;
            var companyDb = httpContext?.User.FindFirst("CompanyDB")?.Value;
            // Sessions given explicitly without a portal session cannot be renewed; the 401
            // surfaces to the caller.
            if (string.IsNullOrEmpty(portalSessionId) || sessionRenewalService == null)
                throw;

            var newSapSessionId = await sessionRenewalService.ForceRenewSapSessionAsync(portalSessionId, companyDb ?? "");
            // Renewal returning the same session would just fail again with 401, so the original
            // error is rethrown instead.
            if (newSapSessionId == sapSessionId)
                throw;

            // Only one renewal per attempt: a second 401 here propagates unchanged.
            return await operation(newSapSessionId);
        }
    }

    private HttpClient CreateClient(string? sapSessionId)
    {
        // The named client "SapSL" must be registered with the service layer base address; the
        // session headers are set as defaults on this client only.
        var client = httpClientFactory.CreateClient("SapSL");
        ApplySession(client.DefaultRequestHeaders, sapSessionId);
        return client;
    }

    /// <summary>
    /// Dispatches the stored session value: an IAM session rides as the Bearer access token
    /// plus its CompanyID header; a cookie session uses the Cookie header.
    /// See <see cref="SapB1IamCredential"/>.
    /// </summary>
    public static void ApplySession(HttpRequestHeaders headers, string? sapSessionId)
    {
        if (SapB1IamCredential.TryReadServiceLayerSession(sapSessionId, out var companyId, out var accessToken))
        {
            headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            // Add throws if the header already exists; CreateClient supplies a fresh client each
            // call, so each client receives it once.
            headers.Add("x-b1-companyID", companyId!);
        }
        else
        {
            // A null session here yields the cookie "B1SESSION=" with no value.
            headers.Add("Cookie", SessionCookie(sapSessionId!));
        }
    }

    /// <summary>
    /// Service Layer expects the session cookie exactly as SAP issues it: <c>B1SESSION=&lt;sessionId&gt;</c>.
    /// Centralized so every call site can't drift to a different cookie name or format.
    /// </summary>
    public static string SessionCookie(string sapSessionId) => $"B1SESSION={sapSessionId}";

    private static async Task EnsureSuccess(HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode)
            return;

        var responseBody = await response.Content.ReadAsStringAsync();

        string friendlyMessage = $"SAP Service Layer request failed ({(int)response.StatusCode}).";

        // The raw body, cut to 500 characters, is kept as the inner exception for diagnostics
        // while the message stays short.
        var inner = new InvalidOperationException(
            responseBody.Length > 500 ? responseBody[..500] : responseBody);

        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(responseBody);
            if (doc.RootElement.TryGetProperty("error", out var errorElement) &&
                errorElement.TryGetProperty("message", out var messageElement))
            {
                // The error message may be a plain string or an object whose text is under
                // "value"; both shapes are accepted.
                var msg = messageElement.ValueKind == System.Text.Json.JsonValueKind.Object
                    ? (messageElement.TryGetProperty("value", out var val) ? val.GetString() : null)
                    : messageElement.GetString();

                friendlyMessage = string.IsNullOrWhiteSpace(msg)
                    ? friendlyMessage
                    : msg;
            }
        }
        catch (System.Text.Json.JsonException)
        {
            // Body isn't JSON; keep the generic status-based message.
        }


        // The status code travels on the exception because the retry and renewal filters decide by
        // it.
        throw new HttpRequestException(
            friendlyMessage,
            inner,
            response.StatusCode);
    }
}
