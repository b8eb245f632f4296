namespace ValdaVex.Mcp;

/// <summary>
/// Bound from the "Mcp" section of appsettings.
/// </summary>
public class McpOptions
{
    /// <summary>
    /// Binding key used with configuration.GetSection.
    /// </summary>
    public const string SectionName = "Mcp";

    /// <summary>
    /// Whether the MCP endpoint is exposed. Off by default so that deploying the
    /// build does not silently open a new surface; it must be switched on in
    /// configuration per environment.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Mount path for the MCP endpoint.
    /// </summary>
    public string Path { get; set; } = "/mcp";

    /// <summary>
    /// When false the server registers the read-only tools only. Useful when an
    /// MCP client must never mutate SAP data.
    /// </summary>
    public bool EnableWriteTools { get; set; } = true;

    /// <summary>
    /// When false the OData query tool is not registered. It is the only tool that
    /// takes an open ended OData string and can touch arbitrary entities.
    /// </summary>
    public bool EnableODataQueryTool { get; set; } = true;

    /// <summary>
    /// Lifetime, in days, of the MCP sessions created at connect time.
    /// </summary>
    public int SessionExpirationDays { get; set; } = 365;
}
