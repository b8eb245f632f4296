namespace BeasBusiness.Models.Permission;

/// <summary>
/// Permission catalog administration.
/// </summary>
[PermissionResource("admin.permissions", Category = "Administration", Module = "Security", Description = "Permission catalog — Full Control manages custom permissions")]
public sealed class AdminPermissionsFeature { }

/// <summary>
/// User permission administration.
/// </summary>
[PermissionResource("admin.users", Category = "Administration", Module = "Security", Description = "User permission administration")]
public sealed class AdminUsersFeature { }

/// <summary>
/// Group permission administration.
/// </summary>
[PermissionResource("admin.groups", Category = "Administration", Module = "Security", Description = "Group permission administration")]
public sealed class AdminGroupsFeature { }

/// <summary>
/// Audit administration.
/// </summary>
[PermissionResource("admin.audit", Category = "Administration", Module = "Auditing", Description = "Audit administration")]
public sealed class AdminAuditFeature { }

/// <summary>
/// UDF configuration.
/// </summary>
[PermissionResource("admin.udf-config", Category = "Administration", Module = "Customization", Description = "UDF configuration")]
public sealed class AdminUdfConfigFeature { }

/// <summary>
/// Webhook subscriptions administration.
/// </summary>
[PermissionResource("admin.webhooks", Category = "Administration", Module = "Integrations", Description = "Webhook subscriptions administration")]
public sealed class AdminWebhooksFeature { }

/// <summary>
/// Read-only webhook analytics dashboard.
/// </summary>
[PermissionResource(
    "admin.webhook-analytics",
    Category = "Administration",
    Module = "Integrations",
    ReadOnly = true,
    Description = "Webhook analytics dashboard")]
public sealed class AdminWebhookAnalyticsFeature { }

/// <summary>
/// Error log viewer. Read-only marker resource.
/// </summary>
[PermissionResource(
    "error-logs",
    Category = "System",
    Module = "Diagnostics",
    Description = "Error log viewer",
    ReadOnly = true)]
public sealed class ErrorLogsFeature { }
