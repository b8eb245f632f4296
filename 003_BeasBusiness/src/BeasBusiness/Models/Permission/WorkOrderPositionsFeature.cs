namespace BeasBusiness.Models.Permission;

/// <summary>
/// Work order positions. Read-only marker resource.
/// </summary>
[PermissionResource("work-order-positions", Category = "Production", Module = "Tracking", ReadOnly = true)]
public sealed class WorkOrderPositionsFeature
{
}
