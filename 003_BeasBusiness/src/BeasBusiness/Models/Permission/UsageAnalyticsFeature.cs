namespace BeasBusiness.Models.Permission;

/// <summary>
/// Usage analytics. Read-only marker resource.
/// </summary>
[PermissionResource("usage-analytics", Category = "System", Module = "Monitoring", ReadOnly = true)]
public sealed class UsageAnalyticsFeature
{
}
