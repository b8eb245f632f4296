namespace ValdaVex.Mcp;

/// <summary>
/// Bound from configuration section "Mcp". Disabled by default; the endpoint is only
/// mapped when Enabled is true.
/// </summary>
public class McpOptions
{
    public const string SectionName = "Mcp";

    /// <summary>
    /// Master switch. Off by default: the MCP endpoint is mapped ONLY when this is true.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>The configured MCP API key.</summary>
    public string? ApiKey { get; set; }

    /// <summary>Route pattern for the MCP endpoint.</summary>
    public string Path { get; set; } = "/mcp";

    /// <summary>The user the configured <see cref="ApiKey"/> belongs to.</summary>
    public string? ApiKeyUser { get; set; }

    /// <summary>Base address under which this server reaches itself.</summary>
    public string? SelfBaseUrl { get; set; }

    /// <summary>Lifetime of the sessions issued for MCP access.</summary>
    public int SessionExpirationDays { get; set; } = 365;

    /// <summary>The throttle for the bearer API-key path.</summary>
    public McpApiKeyRateLimitOptions ApiKeyRateLimit { get; set; } = new();

    /// <summary>The OAuth settings for MCP clients.</summary>
    public Auth.McpOAuthOptions OAuth { get; set; } = new();
}

/// <summary>Fixed-window throttle for the bearer API-key path.</summary>
public class McpApiKeyRateLimitOptions
{
    /// <summary>
    /// With the defaults, each window allows 10 requests per 5 minutes on the API-key path.
    /// </summary>
    public int PermitLimit { get; set; } = 10;

    public int WindowMinutes { get; set; } = 5;
}
