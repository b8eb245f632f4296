/*
 * Runs the SAP B1 IAM sign-in end to end. It requests an authorization code with a PKCE S256
 * challenge, exchanges the code using the verifier, and has the validator accept the access token
 * and reject a tampered copy. It then stores the refresh token in a session and forces a renewal,
 * which must return a bearer Service Layer session and rotate the stored refresh token. A second
 * test builds the iframe preflight controller from a scope and expects a URL on the server's
 * loopback to be refused.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using BeasBusiness.Models.Auth;
using BeasBusiness.Others.Auth;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using ValdaVex.Controllers.System.IframePreflight;
using ValdaVex.Infrastructure.Authentication;

namespace Enterprise.Tests.Outbound;

/// <summary>SAP B1 IAM sign-in against the stand-in issuer (HTTPS, pinned certificate) and the iframe preflight.</summary>
public class SignInAndPreflightTests(OutboundFactory factory) : IClassFixture<OutboundFactory>
{
    [Fact]
    public async Task An_iam_code_gives_a_token_the_validator_accepts_and_the_session_renews_its_bearer_with_the_refresh_token()
    {
        var settings = factory.Services.GetRequiredService<IOptions<SapB1IamSettings>>().Value;
        const string redirect = "http://localhost:5173/auth/iam";
        // 32 random bytes become 64 hex characters, inside the 43 to 128 character range PKCE
        // allows for a verifier.
        var verifier = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        // Redirects are turned off so the Location of the authorize response, which carries the
        // code, can be read. The certificate callback comes from the settings, so the issuer's
        // certificate is checked the same way the application checks it.
        using var http = new HttpClient(new HttpClientHandler
        {
            AllowAutoRedirect = false,
            ServerCertificateCustomValidationCallback = settings.CertificateValidationCallback(),
        });
        using var authorize = await http.GetAsync(QueryHelpers.AddQueryString(settings.AuthorizationEndpoint, new Dictionary<string, string?>
        {
            ["client_id"] = settings.ClientId, ["redirect_uri"] = redirect, ["response_type"] = "code", ["login_hint"] = "manager",
            ["code_challenge"] = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_'),
            ["code_challenge_method"] = "S256",
        }));
        // If the issuer answers without a redirect, Location is null and this line throws before
        // the exchange is attempted.
        var code = QueryHelpers.ParseQuery(authorize.Headers.Location!.Query)["code"].ToString();

        using var scope = factory.Services.CreateScope();
        var iam = scope.ServiceProvider.GetRequiredService<ISapB1IamClient>();
        var tokens = await iam.ExchangeCodeAsync(code, verifier, redirect);
        Assert.True(tokens.Success, tokens.Error);

        var identity = await factory.Services.GetRequiredService<SapB1IamTokenValidator>().ValidateAsync(tokens.AccessToken, CancellationToken.None);
        Assert.Equal("manager", identity!.FindFirst("preferred_username")!.Value);
        // The same token with its last four characters replaced must make ValidateAsync return
        // null rather than an identity.
        Assert.Null(await factory.Services.GetRequiredService<SapB1IamTokenValidator>().ValidateAsync(tokens.AccessToken[..^4] + "AAAA", CancellationToken.None));

        // A session holding the IAM refresh token renews its Service Layer bearer through the refresh grant; the
        // refresh token is one-shot, so the rotated one is stored and the spent one is refused.
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(StandIns.Company);
        var sessions = scope.ServiceProvider.GetRequiredService<ISessionsRepository>();
        var encryption = scope.ServiceProvider.GetRequiredService<ISessionEncryptionService>();
        // (The bearer is held in memory only: the session row keeps no Service Layer session.)
        var session = await sessions.CreateAsync("manager", "manager", string.Empty,
            SapB1IamCredential.Store(tokens.RefreshToken, "1", encryption.Encrypt), null, null, DateTime.Now.AddHours(1));
        try
        {
            // The forced renewal must use the refresh grant and return a Service Layer session
            // string for company "1".
            var renewed = await scope.ServiceProvider.GetRequiredService<ISessionRenewalService>().ForceRenewSapSessionAsync(session.Code, StandIns.Company);

            Assert.True(SapB1IamCredential.TryReadServiceLayerSession(renewed, out var companyId, out var bearer));
            Assert.Equal("1", companyId);
            Assert.NotNull(await factory.Services.GetRequiredService<SapB1IamTokenValidator>().ValidateAsync(bearer!, CancellationToken.None));
            // Decrypting the credential stored after renewal must yield a refresh token different
            // from the one first issued.
            Assert.True(SapB1IamCredential.TryRead(await sessions.GetEncryptedPasswordAsync(session.Code), encryption.Decrypt, out var rotated, out _));
            Assert.NotEqual(tokens.RefreshToken, rotated);
            // The spent refresh token must now fail, and the failure must be reported as
            // permanent, not transient.
            var replay = await iam.RefreshAsync(tokens.RefreshToken);
            Assert.False(replay.Success);
            Assert.False(replay.IsTransientFailure);
        }
        finally
        {
            // clearCredential: true also drops the stored refresh token, so the session leaves
            // nothing usable behind.
            await sessions.RevokeAsync(session.Code, clearCredential: true);
        }
    }

    [Fact]
    public async Task The_iframe_preflight_refuses_a_url_on_the_servers_own_loopback()
    {
        using var scope = factory.Services.CreateScope();
        // ActivatorUtilities fills the controller's constructor from the scope, so Get is called
        // directly without an HTTP request.
        var controller = ActivatorUtilities.CreateInstance<IframePreflightController>(scope.ServiceProvider);

        // StandIns.OutboundUrl resolves to the server's own loopback; the refusal is an
        // ArgumentException whose message mentions a public address.
        var refused = await Assert.ThrowsAsync<ArgumentException>(() => controller.Get(StandIns.OutboundUrl + "/frame/open", CancellationToken.None));
        Assert.Contains("public address", refused.Message);
    }
}
