/*
 * Authenticates bearer-token requests against one configured API key. The handler reads the key
 * and the optional fixed user through McpApiKeySettings, takes the company database and the user
 * from request headers, and builds the principal through McpIdentityFactory. A request is handed
 * to the other schemes with NoResult when it has no Bearer prefix, no key is configured, or the
 * company or user is missing. A wrong key is recorded with McpApiKeyThrottle under the same client
 * key that McpApiKeyThrottleMiddleware checks before authentication runs.
 * McpApiKeyThrottle.IsApiKeyRequest repeats these header checks, so the two must change together.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ValdaVex.Mcp.Auth;

/// <summary>
/// Authenticates requests that present the configured API key as a bearer token and act on behalf
/// of the configured user, or of the user named in the request header when none is configured.
/// </summary>
public class McpApiKeyAuthenticationHandler : AuthenticationHandler<McpApiKeyAuthenticationOptions>
{
    /// <summary>
    /// Used both as the identity's authentication type and as the ticket's scheme name.
    /// </summary>
    public const string SchemeName = "McpApiKey";
    /// <summary>
    /// McpApiKeyThrottle.IsApiKeyRequest reads these two header names as well.
    /// </summary>
    public const string CompanyDbHeader = "X-Beas-CompanyDB";
    public const string UserCodeHeader = "X-Beas-UserCode";

    private readonly IOptionsMonitor<McpOptions> mcpOptions;
    private readonly McpIdentityFactory identityFactory;
    private readonly McpApiKeyThrottle throttle;

    public McpApiKeyAuthenticationHandler(
        IOptionsMonitor<McpApiKeyAuthenticationOptions> options,
        ILoggerFactory loggerFactory,
        System.Text.Encodings.Web.UrlEncoder encoder,
        IOptionsMonitor<McpOptions> mcpOptions,
        McpIdentityFactory identityFactory,
        McpApiKeyThrottle throttle)
        : base(options, loggerFactory, encoder)
    {
        this.mcpOptions = mcpOptions;
        this.identityFactory = identityFactory;
        this.throttle = throttle;
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // A missing header gives an empty string, so the Bearer test fails and the request falls
        // through with NoResult.
        var authorization = Request.Headers.Authorization.ToString();
        if (!authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return AuthenticateResult.NoResult();

        // CurrentValue is read on every request, so a changed key or fixed user applies to the
        // next request.
        var settings = mcpOptions.CurrentValue;
        var configured = McpApiKeySettings.ConfiguredKey(settings);
        if (configured is null)
            return AuthenticateResult.NoResult();

        var companyDb = Request.Headers[CompanyDbHeader].ToString();
        var fixedUser = McpApiKeySettings.FixedUser(settings);
        // When a fixed user is configured, the user-code header is ignored completely.
        var userCode = fixedUser ?? Request.Headers[UserCodeHeader].ToString();

        // Without a company and a user the bearer token is not meant for this scheme; leave it to
        // the other schemes.
        if (string.IsNullOrEmpty(companyDb) || string.IsNullOrEmpty(userCode))
            return AuthenticateResult.NoResult();

        // An unknown company database name is rejected before it is used.
        if (!BeasBusiness.Others.Tenant.TenantProvider.IsValidCompanyDB(companyDb))
            return AuthenticateResult.Fail("Invalid company database name.");

        // The slice drops the seven-character prefix and Trim removes surrounding spaces, so
        // "Bearer  abc " compares "abc".
        var presented = authorization["Bearer ".Length..].Trim();
        // Only this mismatch counts against the client; the NoResult paths and the company-name
        // rejection record nothing.
        if (!FixedTimeEquals(presented, configured))
        {
            throttle.RecordFailure(McpApiKeyThrottle.ClientKey(Context));
            return AuthenticateResult.Fail("Invalid API key.");
        }

        // "api-key" is passed to the factory as the login method, and a null identity becomes a
        // failure rather than NoResult.
        var identity = await identityFactory.CreateAsync(companyDb, userCode, "api-key", SchemeName);
        return identity is null
            ? AuthenticateResult.Fail("Unknown company or user.")
            : AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName));
    }

    /// <summary>
    /// Compares the UTF-8 bytes of both keys in constant time.
    /// </summary>
    private static bool FixedTimeEquals(string presented, string configured)
    {
        // The comparison runs on bytes. Keys with different byte lengths never match.
        var presentedBytes = Encoding.UTF8.GetBytes(presented);
        var configuredBytes = Encoding.UTF8.GetBytes(configured);
        return CryptographicOperations.FixedTimeEquals(presentedBytes, configuredBytes);
    }
}

public class McpApiKeyAuthenticationOptions : AuthenticationSchemeOptions
{
}
