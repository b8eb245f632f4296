/*
 * Checks what a validated token carries beyond its signature and turns it into the application's
 * identity. ResolveAsync runs after the bearer handler accepts a token. It checks, in order, that
 * claims are present, that the required scope is granted, that a company is selected and that the
 * user code fits that company. Last, McpIdentityFactory confirms the company and user and supplies
 * permissions. The first failing check fails the context with a message; on success the token
 * principal is replaced.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication.JwtBearer;

namespace ValdaVex.Mcp.Auth;

/// <summary>
/// Turns a validated SAP B1 IAM access token into the MCP request <see cref="ClaimsIdentity"/>: the token must carry
/// the required scope, the user is taken from its identity claim, the company from the <c>X-Beas-CompanyDB</c>
/// header, the configured company claim or <c>Mcp:OAuth:DefaultCompanyDB</c>. Identity, company/user knowledge and
/// the permission claims are produced by <see cref="McpIdentityFactory"/>.
/// </summary>
public class McpOAuthPrincipalResolver
{
    /// <summary>The OAuth scope claim.</summary>
    private const string ScopeClaim = "scope";

    /// <summary>The OAuth client claim kept for client distinction.</summary>
    private const string ClientIdClaim = "azp";

    private readonly McpIdentityFactory identityFactory;
    private readonly McpOAuthOptions options;
    private readonly ILogger<McpOAuthPrincipalResolver> logger;

    public McpOAuthPrincipalResolver(McpIdentityFactory identityFactory, Microsoft.Extensions.Options.IOptions<McpOptions> mcpOptions, ILogger<McpOAuthPrincipalResolver> logger)
    {
        this.identityFactory = identityFactory;
        // Only the OAuth subsection of the MCP options is kept, read once when the resolver is
        // constructed.
        options = mcpOptions.Value.OAuth;
        this.logger = logger;
    }

    /// <summary>Resolves the token principal; the company (header, claim or default) must be known and the user not locked out.</summary>
    public async Task ResolveAsync(TokenValidatedContext context)
    {
        var token = context.Principal;
        if (token is null)
        {
            context.Fail("The access token carries no claims.");
            return;
        }

        if (!HasScope(token, options.RequiredScope))
        {
            context.Fail($"The access token lacks the required scope '{options.RequiredScope}'.");
            return;
        }

        // The company is resolved before the user because an IAM subject is only accepted for the
        // company its given_name names.
        var companyDB = ResolveCompanyDB(context.HttpContext.Request, token, options);
        if (string.IsNullOrEmpty(companyDB))
        {
            context.Fail("No company selected: send the X-Beas-CompanyDB header or configure Mcp:OAuth:DefaultCompanyDB.");
            return;
        }

        var userCode = ResolveUserCode(token, options, companyDB, out var failure);
        if (userCode is null)
        {
            logger.LogWarning("MCP OAuth token rejected: {Reason}", failure);
            context.Fail(failure);
            return;
        }

        // The method label oauth keeps these cached identities apart from those of other sign-in
        // methods for the same company and user.
        var identity = await identityFactory.CreateAsync(companyDB, userCode, "oauth", context.Scheme.Name);
        if (identity is null)
        {
            logger.LogWarning("MCP OAuth token for user {UserCode} rejected: company {CompanyDB} or user not found", userCode, companyDB);
            context.Fail("Unknown company or user.");
            return;
        }

        var clientId = token.FindFirst(ClientIdClaim)?.Value;
        if (!string.IsNullOrEmpty(clientId))
            identity.AddClaim(new Claim("McpClientId", clientId));
        // Replacing the principal drops every other token claim; downstream code sees only the
        // factory's claims plus McpClientId.
        context.Principal = new ClaimsPrincipal(identity);
    }

    /// <summary>Whether the scope list of an OAuth token contains the required scope.</summary>
    public static bool HasScope(ClaimsPrincipal token, string requiredScope)
    {
        // An empty required scope disables the check, so any validated token passes.
        if (string.IsNullOrEmpty(requiredScope))
            return true;

        // Scope claims may repeat or hold space-separated lists; for example, "openid profile"
        // splits into two entries. Matching is ordinal, so case must agree exactly.
        return token.FindAll(ScopeClaim)
            .SelectMany(claim => claim.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Contains(requiredScope, StringComparer.Ordinal);
    }

    /// <summary>
    /// The SAP user code. A SAP B1 IAM subject is decoded to the user code, which must have been issued for the
    /// selected company; any other claim value is taken verbatim.
    /// </summary>
    public static string? ResolveUserCode(ClaimsPrincipal token, McpOAuthOptions options, string companyDB, out string? failure)
    {
        failure = null;
        var subject = token.FindFirst(options.UserCodeClaim)?.Value;
        if (string.IsNullOrEmpty(subject))
        {
            failure = $"The access token has no '{options.UserCodeClaim}' claim to identify the SAP user.";
            return null;
        }

        // Subjects that are not IAM subjects, such as a plain user name, are used verbatim and
        // skip the company check.
        if (!SapB1IamIdentity.TryGetUserCode(subject, out var userCode))
            return subject;

        // a company selection naming another company contradicts the SAP account this token was issued for
        if (!SapB1IamIdentity.IsIssuedForCompany(token, companyDB, userCode))
        {
            failure = $"The SAP B1 IAM token of user '{userCode}' was not issued for company '{companyDB}'.";
            return null;
        }
        return userCode;
    }

    /// <summary>
    /// The SAP company: the <c>X-Beas-CompanyDB</c> header wins, then <see cref="McpOAuthOptions.CompanyClaim"/>, then
    /// <see cref="McpOAuthOptions.DefaultCompanyDB"/>.
    /// </summary>
    public static string? ResolveCompanyDB(HttpRequest request, ClaimsPrincipal token, McpOAuthOptions options)
    {
        // A missing or whitespace-only header falls through, and a present value is trimmed, so "
        // X " becomes X. Several header values are joined with commas by StringValues.ToString.
        var header = request.Headers["X-Beas-CompanyDB"].ToString();
        if (!string.IsNullOrWhiteSpace(header))
            return header.Trim();

        // An empty CompanyClaim setting skips the claim lookup entirely.
        var claim = string.IsNullOrEmpty(options.CompanyClaim) ? null : token.FindFirst(options.CompanyClaim)?.Value;
        if (!string.IsNullOrWhiteSpace(claim))
            return claim.Trim();

        if (!string.IsNullOrWhiteSpace(options.DefaultCompanyDB))
            return options.DefaultCompanyDB.Trim();

        return null;
    }
}
