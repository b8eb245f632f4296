namespace ValdaVex.Mcp.Auth;

/// <summary>
/// How an MCP request was authenticated.
/// </summary>
public static class McpAuthMethod
{
    /// <summary>Claim type carrying the authentication method.</summary>
    public const string ClaimType = "McpAuthMethod";

    /// <summary>Authenticated with an API key.</summary>
    public const string ApiKey = "api-key";

    /// <summary>Authenticated with an OAuth bearer token.</summary>
    public const string OAuth = "oauth";
}
