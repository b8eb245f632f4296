namespace ValdaVex.Mcp;

/// <summary>
/// Permission names for MCP operations.
/// </summary>
public static class McpPermissions
{
    /// <summary>
    /// Permission required to invoke MCP tools that mutate state (create/update/delete).
    /// </summary>
    public const string WriteTools = "mcp.write-tools";

    /// <summary>
    /// Permission required to use MCP's built-in OData query tools.
    /// </summary>
    public const string ODataQuery = "mcp.odata-query";

    /// <summary>
    /// Permission that lets an MCP tool caller perform write operations without
    /// supplying a confirmation reason.
    /// </summary>
    public const string WriteWithoutConfirmation = "mcp.write-without-confirmation";

    /// <summary>
    /// Permission required to use MCP tools that return personal-data fields.
    /// </summary>
    public const string PersonalData = "mcp.personal-data";
}
