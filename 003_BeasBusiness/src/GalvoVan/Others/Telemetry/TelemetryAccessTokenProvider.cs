/*
 * Supplies the bearer token for collector exports from a client-credentials request and keeps it
 * in instance fields until one minute before its stated lifetime ends. GetTokenAsync returns a
 * fresh cached token directly and otherwise serialises refreshes through a one-slot semaphore, so
 * concurrent callers share a single request. Invalidate empties the cache, which makes the next
 * GetTokenAsync fetch again.
 */
using System.Net.Http;
using System.Text.Json;
using BeasBusiness.Models.Analytics;
using Microsoft.Extensions.Options;

namespace BeasBusiness.Others.Telemetry;

/// <summary>
/// Obtains and caches the OAuth2 bearer token used to authenticate collector
/// exports. The token is refreshed shortly before it expires.
/// </summary>
public class TelemetryAccessTokenProvider
{
    // Safety margin so a token is never used the instant it expires.
    private static readonly TimeSpan ExpirySafetyMargin = TimeSpan.FromSeconds(60);
    // Used when the token response omits expires_in.
    private const int DefaultExpiresInSeconds = 300;

    private readonly IHttpClientFactory httpClientFactory;
    private readonly AnalyticsSyncSettings settings;

    private readonly SemaphoreSlim refreshLock = new(1, 1);
    private string? cachedToken;
    private DateTime cachedTokenExpiresAtUtc = DateTime.MinValue;

    public TelemetryAccessTokenProvider(IHttpClientFactory httpClientFactory, IOptions<AnalyticsSettings> settings)
    {
        this.httpClientFactory = httpClientFactory;
        this.settings = settings.Value.Sync;
    }

    public async Task<string> GetTokenAsync(CancellationToken cancellationToken)
    {
        // Fast path without the lock while the cached token is still inside its shortened
        // lifetime.
        if (cachedToken is not null && DateTime.UtcNow < cachedTokenExpiresAtUtc)
            return cachedToken;

        await refreshLock.WaitAsync(cancellationToken);
        try
        {
            // Checked again under the lock: a caller that waited while another refreshed gets the
            // new token instead of requesting its own.
            if (cachedToken is not null && DateTime.UtcNow < cachedTokenExpiresAtUtc)
                return cachedToken;

            var (token, expiresInSeconds) = await RequestTokenAsync(cancellationToken);

            cachedToken = token;
            // With expires_in 3600 the token is reused for 3540 seconds; a lifetime of 60 seconds
            // or less is already expired when stored, so every call refreshes.
            cachedTokenExpiresAtUtc = DateTime.UtcNow
                                           .AddSeconds(expiresInSeconds)
                                           - ExpirySafetyMargin;

            return token;
        }
        finally
        {
            // Released in finally so a failed or cancelled request leaves the lock free; the cache
            // then stays as it was.
            refreshLock.Release();
        }
    }

    /// <summary>
    /// Discards the cached token so the next export fetches a fresh one.
    /// Called when the collector rejects a request with 401 (token revoked or
    /// rotated before its published expiry).
    /// </summary>
    public void Invalidate()
    {
        cachedToken = null;
        cachedTokenExpiresAtUtc = DateTime.MinValue;
    }

    private async Task<(string Token, int ExpiresInSeconds)> RequestTokenAsync(CancellationToken cancellationToken)
    {
        var client = httpClientFactory.CreateClient("AnalyticsSync");

        var form = new Dictionary<string, string>
        {
            ["grant_type"]    = "client_credentials",
            ["client_id"]     = settings.ClientId,
            ["client_secret"] = ResolveClientSecret()
        };

        using var response = await client.PostAsync(
            settings.TokenUrl,
            new FormUrlEncodedContent(form),
            cancellationToken);

        // A rejected request throws with status, reason and body; GetTokenAsync passes the
        // exception on and caches nothing.
        if (!response.IsSuccessStatusCode)
        {
            var failureBody = await response.Content.ReadAsStringAsync(cancellationToken);
            throw new HttpRequestException(
                $"Telemetry token request failed: HTTP {(int)response.StatusCode} {response.ReasonPhrase} {failureBody}");
        }

        var contentStream = await response.Content.ReadAsStreamAsync(cancellationToken);
        using var payload = await JsonDocument.ParseAsync(contentStream, cancellationToken: cancellationToken);

        // A JSON null token becomes an HttpRequestException; a missing access_token property makes
        // GetProperty throw instead.
        var token = payload.RootElement.GetProperty("access_token").GetString()
                    ?? throw new HttpRequestException("Telemetry token response carried no access_token.");

        var expiresInSeconds = payload.RootElement.TryGetProperty("expires_in", out var expiresInElement)
            ? expiresInElement.GetInt32()
            : DefaultExpiresInSeconds;

        return (token, expiresInSeconds);
    }

    /// <summary>
    /// On Windows the configured secret goes through EncryptionHelper.Decrypt first; on other
    /// systems it is sent as configured.
    /// </summary>
    private string ResolveClientSecret() =>
        OperatingSystem.IsWindows() ? Others.Utils.EncryptionHelper.Decrypt(settings.ClientSecret) : settings.ClientSecret;
}
