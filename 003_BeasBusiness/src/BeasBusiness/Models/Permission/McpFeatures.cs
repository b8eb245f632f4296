namespace BeasBusiness.Models.Permission;

/// <summary>
/// What an AI client (the MCP server) may do, granted per user or group. Read-only marker resources; the
/// two read through the claim itself (writing without confirmation, personal data) open only on an explicit grant.
/// </summary>
[PermissionResource("mcp.write-tools", Category = "Admin", Module = "MCP", ReadOnly = true, Description = "MCP write tools")]
public sealed class McpWriteToolsFeature { }

[PermissionResource("mcp.odata-query", Category = "Admin", Module = "MCP", ReadOnly = true, Description = "MCP OData query tool")]
public sealed class McpODataQueryFeature { }

[PermissionResource("mcp.write-without-confirmation", Category = "Admin", Module = "MCP", ReadOnly = true, ExplicitGrantOnly = true,
    Description = "MCP writes without asking the user to confirm")]
public sealed class McpWriteWithoutConfirmationFeature { }

[PermissionResource("mcp.personal-data", Category = "Admin", Module = "MCP", ReadOnly = true, ExplicitGrantOnly = true,
    Description = "MCP results with personal data")]
public sealed class McpPersonalDataFeature { }
