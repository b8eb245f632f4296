namespace BeasBusiness.Models.Permission;

/// <summary>
/// The log of MCP tool calls (api/system/McpCallLogs). Read-only marker resource.
/// </summary>
[PermissionResource("mcp-call-log", Category = "Admin", Module = "Auditing", ReadOnly = true,
    Description = "MCP call log viewer")]
public sealed class McpCallLogFeature
{
}
