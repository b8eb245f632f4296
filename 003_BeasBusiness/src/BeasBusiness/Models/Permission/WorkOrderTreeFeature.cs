namespace BeasBusiness.Models.Permission;

/// <summary>
/// Work order tree. Read-only marker resource.
/// </summary>
[PermissionResource("work-order-tree", Category = "Production", Module = "Tracking", ReadOnly = true)]
public sealed class WorkOrderTreeFeature
{
}
