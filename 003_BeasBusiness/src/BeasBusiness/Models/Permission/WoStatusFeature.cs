namespace BeasBusiness.Models.Permission;

/// <summary>
/// Work Order Status. Read-only marker resource.
/// </summary>
[PermissionResource("wo-status", Category = "Production", Module = "Work Orders", ReadOnly = true)]
public sealed class WoStatusFeature
{
}
