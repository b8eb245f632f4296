namespace ValdaVex.Mcp.Auth;

/// <summary>
/// Options of the <c>Mcp:OAuth</c> section: MCP clients authenticate against the SAP B1 IAM realm, and this API
/// validates the realm's access tokens as resource server. The user is taken from <see cref="UserCodeClaim"/>,
/// the company from the <c>X-Beas-CompanyDB</c> header, <see cref="CompanyClaim"/> or <see cref="DefaultCompanyDB"/>.
/// </summary>
public class McpOAuthOptions
{
    /// <summary>Whether MCP OAuth authentication is enabled.</summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// The SAP B1 IAM realm URL (<c>https://&lt;host&gt;:40020/auth/realms/sapb1</c>): the token issuer and the
    /// authorization server announced to clients.
    /// </summary>
    public string Authority { get; set; } = string.Empty;

    /// <summary>The expected <c>aud</c> claim: Keycloak sets it to the client the token was issued for.</summary>
    public string Audience { get; set; } = string.Empty;

    /// <summary>The scope the access token must carry.</summary>
    public string RequiredScope { get; set; } = "beas_mcp:access";

    /// <summary>The access-token claim holding the user identity ("preferred_username" by default).</summary>
    public string UserCodeClaim { get; set; } = "preferred_username";

    /// <summary>The access-token claim holding the SAP company; empty when no claim is read.</summary>
    public string CompanyClaim { get; set; } = string.Empty;

    /// <summary>The company used when neither the header nor the company claim names one.</summary>
    public string DefaultCompanyDB { get; set; } = string.Empty;

    /// <summary>
    /// The resource this API announces in its protected-resource metadata. Derived from the running host when not
    /// set; must match the host and URL prefix the clients reach the MCP endpoint on.
    /// </summary>
    public string ResourceUrl { get; set; } = string.Empty;

    /// <summary>Require HTTPS metadata addresses; disable only for a local test realm started without TLS.</summary>
    public bool RequireHttpsMetadata { get; set; } = true;

    /// <summary>
    /// Validate the SAP B1 IAM authority server certificate on the back-channel (fetching its OpenID configuration
    /// and signing keys). Defaults to validated.
    /// </summary>
    public bool ValidateAuthorityCertificate { get; set; } = true;
}
