using BeasBusiness.Models.Auth;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using System.Security.Claims;

namespace ValdaVex.Infrastructure.Authentication;

/// <summary>
/// Validator of the access tokens issued by SAP Business One IAM.
///
/// Validation, in order :
/// <list type="number">
///   <item>signature, verified against the signing keys of the issuer's
///         OpenID configuration, retrieved over HTTPS under
///         <see cref="SapB1IamSettings.CertificateValidationCallback"/> ;</item>
///   <item>issuer ; audience deliberately not validated ;</item>
///   <item>lifetime, within a clock skew tolerance of 30 seconds ;</item>
///   <item>authorized party (<c>azp</c>) = ClientId.</item>
/// </list>
/// </summary>
public sealed class SapB1IamTokenValidator
{
    private const string AuthorizedPartyClaim = "azp";

    private readonly SapB1IamSettings settings;
    private readonly ILogger<SapB1IamTokenValidator> logger;
    /// <summary>
    /// MapInboundClaims off keeps raw JWT claim names, so "azp" can be looked up as is.
    /// </summary>
    private readonly JsonWebTokenHandler handler = new() { MapInboundClaims = false };
    /// <summary>
    /// Lazy defers creating the HTTP client and configuration manager until the first token is
    /// validated.
    /// </summary>
    private readonly Lazy<ConfigurationManager<OpenIdConnectConfiguration>> configuration;

    public SapB1IamTokenValidator(
        IOptions<SapB1IamSettings> settings,
        ILogger<SapB1IamTokenValidator> logger)
    {
        this.settings = settings.Value;
        this.logger = logger;
        configuration = new Lazy<ConfigurationManager<OpenIdConnectConfiguration>>(CreateConfigurationManager);
    }

    /// <summary>
    /// Validates <paramref name="accessToken"/> and returns its claims identity,
    /// or <c>null</c> if the token is invalid for any reason. When the
    /// signing keys have rotated since they were cached, one single refresh is
    /// performed and the token re-checked.
    /// </summary>
    /// <exception cref="OperationCanceledException">
    /// <paramref name="ct"/> was canceled — deliberately not swallowed as a
    /// failed validation.
    /// </exception>
    public async Task<ClaimsIdentity?> ValidateAsync(string accessToken, CancellationToken ct)
    {
        var result = await ValidateSignatureAndLifetimeAsync(accessToken, ct);
        // Only an unknown signing key triggers a refresh, and only once, so an invalid token
        // cannot cause repeated fetches.
        if (result is { IsValid: false, Exception: SecurityTokenSignatureKeyNotFoundException })
        {
            configuration.Value.RequestRefresh();
            result = await ValidateSignatureAndLifetimeAsync(accessToken, ct);
        }

        // A null result from a failed key download also ends here as an invalid token.
        if (result is not { IsValid: true })
        {
            return null;
        }

        var authorizedParty = result.ClaimsIdentity.FindFirst(AuthorizedPartyClaim)?.Value;
        // The authorized party must equal ClientId exactly; a missing azp claim rejects the token.
        return string.Equals(authorizedParty, settings.ClientId, StringComparison.Ordinal)
            ? result.ClaimsIdentity
            : null;
    }

    private async Task<TokenValidationResult?> ValidateSignatureAndLifetimeAsync(
        string accessToken,
        CancellationToken ct)
    {
        OpenIdConnectConfiguration jwks;
        try
        {
            jwks = await configuration.Value.GetConfigurationAsync(ct);
        }
        catch (Exception ex) when (
            ex is HttpRequestException or InvalidOperationException or IOException or TaskCanceledException
            && !ct.IsCancellationRequested)
        {
            // A TaskCanceledException reaches here only as a network timeout —
            // a genuine caller cancellation is let through by the filter above.
            logger.LogError(ex, "SAP B1 IAM sign-in: the signing keys of {Issuer} could not be read.", settings.Issuer);
            return null;
        }

        // Audience is not checked, so the azp comparison in ValidateAsync is what ties the token
        // to this client.
        return await handler.ValidateTokenAsync(accessToken, new TokenValidationParameters
        {
            ValidIssuer = settings.Issuer,
            ValidateIssuer = true,
            IssuerSigningKeys = jwks.SigningKeys,
            ValidateIssuerSigningKey = true,
            ValidateLifetime = true,
            ClockSkew = TimeSpan.FromSeconds(30),
            ValidateAudience = false
        });
    }

    private ConfigurationManager<OpenIdConnectConfiguration> CreateConfigurationManager()
    {
        var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = settings.CertificateValidationCallback()
        };
        // The issuer is concatenated directly, so a trailing slash in the setting would produce a
        // double slash in the discovery URL.
        return new ConfigurationManager<OpenIdConnectConfiguration>(
            settings.Issuer + "/.well-known/openid-configuration",
            new OpenIdConnectConfigurationRetriever(),
            new HttpDocumentRetriever(new HttpClient(handler)) { RequireHttps = true });
    }
}
