/*
 * Requests tokens from the SAP B1 IAM token endpoint and returns the outcome as a SapB1IamTokens
 * value. Both public methods build a grant-specific form and pass it to RequestAsync. RequestAsync
 * adds the client credentials, posts the form through a named HttpClient and maps the response. A
 * success holds the access token, the refresh token and an absolute UTC expiry. A failure holds a
 * reason code and a retry flag: server errors, transport errors, cancellation and malformed JSON
 * are retryable, while a missing configuration, error bodies, a missing access token and a
 * rejected certificate are not.
 */
using System.Net.Http.Json;
using System.Net.Security;
using System.Security.Authentication;
using BeasBusiness.Models.Auth;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BeasBusiness.Services.Implementations.System.Auth;

/// <summary>
/// Client for the SAP B1 Identity &amp; Access Management token endpoint.
///
/// Two grant types go through the same endpoint and differ only in the form we send:
///
///   * <c>authorization_code</c> — redeems an authorization code together with its PKCE verifier.
///   * <c>refresh_token</c> — redeems a refresh token for a new access token.
///
/// Errors come back as RFC 6749 bodies (<c>{ "error", "error_description" }</c>); the <c>error</c>
/// value is passed on as the failure reason.
/// </summary>
public class SapB1IamClient : ISapB1IamClient
{
    /// <summary>
    /// Passed to IHttpClientFactory.CreateClient, so it must match the name under which the client
    /// is registered.
    /// </summary>
    public const string HttpClientName = "SapB1Iam";

    private readonly IHttpClientFactory httpClientFactory;
    private readonly SapB1IamSettings settings;
    private readonly ILogger<SapB1IamClient> logger;

    public SapB1IamClient(
        IHttpClientFactory httpClientFactory,
        IOptions<SapB1IamSettings> settings,
        ILogger<SapB1IamClient> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.settings = settings.Value;
        this.logger = logger;
    }

    public Task<SapB1IamTokens> ExchangeCodeAsync(
        string code,
        string codeVerifier,
        string redirectUri,
        CancellationToken ct = default) => RequestAsync(new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code",
            ["code"] = code,
            ["code_verifier"] = codeVerifier,
            ["redirect_uri"] = redirectUri,
        }, ct);

    public Task<SapB1IamTokens> RefreshAsync(string refreshToken, CancellationToken ct = default) => RequestAsync(new Dictionary<string, string>
    {
        ["grant_type"] = "refresh_token",
        ["refresh_token"] = refreshToken,
    }, ct);

    private async Task<SapB1IamTokens> RequestAsync(Dictionary<string, string> form, CancellationToken ct)
    {
        // Returns before any network call is made.
        if (!settings.IsConfigured)
        {
            return SapB1IamTokens.Failed("not_configured", retry: false);
        }

        // These keys are written into the caller's dictionary. The secret is sent only when it is
        // non-empty.
        form["client_id"] = settings.ClientId;
        if (!string.IsNullOrEmpty(settings.ClientSecret))
        {
            form["client_secret"] = settings.ClientSecret;
        }

        try
        {
            var http = httpClientFactory.CreateClient(HttpClientName);
            using var response = await http.PostAsync(
                settings.TokenEndpoint,
                new FormUrlEncodedContent(form),
                ct);

            // A 5xx is a server-side failure; report it as retryable.
            if ((int)response.StatusCode >= 500)
            {
                logger.LogWarning(
                    "SAP B1 IAM token request ({GrantType}) failed: HTTP {Status}",
                    form["grant_type"], (int)response.StatusCode);
                return SapB1IamTokens.Failed($"http_{(int)response.StatusCode}", retry: true);
            }

            // Every non-5xx body is parsed. A non-JSON body throws a JsonException, which the last
            // catch turns into a retryable "unreachable".
            using var document = global::System.Text.Json.JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct));
            var root = document.RootElement;

            if (!response.IsSuccessStatusCode)
            {
                // For example, a 400 with {"error":"invalid_grant"} gives "invalid_grant". A 401
                // without an error property gives "http_401", and an error property that holds
                // null gives "error".
                var error = root.TryGetProperty("error", out var e) ? e.GetString() ?? "error" : $"http_{(int)response.StatusCode}";
                logger.LogWarning("SAP B1 IAM token request ({GrantType}) failed: {Error}", form["grant_type"], error);
                return SapB1IamTokens.Failed(error, retry: false);
            }

            // Missing properties become empty strings, so a successful result can carry an empty
            // refresh token.
            var accessToken = root.TryGetProperty("access_token", out var at) ? at.GetString() ?? string.Empty : string.Empty;
            var refreshToken = root.TryGetProperty("refresh_token", out var rt) ? rt.GetString() ?? string.Empty : string.Empty;
            // If expires_in is missing or not an Int32, 300 seconds is used. For example,
            // expires_in 3600 puts the expiry one hour after now.
            var expiresIn = root.TryGetProperty("expires_in", out var ei) && ei.TryGetInt32(out var seconds) ? seconds : 300;

            // A success status without an access token is still a failure, and it is not
            // retryable.
            if (string.IsNullOrEmpty(accessToken))
            {
                return SapB1IamTokens.Failed("no_access_token", retry: false);
            }

            return new SapB1IamTokens
            {
                Success = true,
                AccessToken = accessToken,
                RefreshToken = refreshToken,
                AccessTokenExpiresAtUtc = DateTime.UtcNow.AddSeconds(expiresIn),
            };
        }
        catch (HttpRequestException exception) when (exception.InnerException is AuthenticationException)
        {
            // The Identity Service's server certificate is not accepted; retrying cannot succeed
            // until the configured certificate is updated.
            logger.LogError(exception,
                "SAP B1 IAM refused: its server certificate is not accepted. If it was renewed, update Authentication:SapB1Iam:AuthorityCertificateThumbprint (rerun DeployExtensions.ps1 -SsoOnly).");
            // Comes before the general handler, so TLS authentication failures are never reported
            // as retryable.
            return SapB1IamTokens.Failed("certificate_rejected", retry: false);
        }
        catch (Exception exception) when (
            exception is HttpRequestException or TaskCanceledException or global::System.Text.Json.JsonException)
        {
            // This covers other HttpRequestExceptions, timeouts, cancellation through ct
            // (TaskCanceledException) and malformed JSON; all are reported as retryable.
            logger.LogWarning(exception, "SAP B1 IAM token request ({GrantType}) could not be completed", form["grant_type"]);
            return SapB1IamTokens.Failed("unreachable", retry: true);
        }
    }
}
