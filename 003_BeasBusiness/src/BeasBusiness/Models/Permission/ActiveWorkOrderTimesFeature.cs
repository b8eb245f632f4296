namespace BeasBusiness.Models.Permission;

/// <summary>
/// Times on active work orders. Read-only marker resource.
/// </summary>
[PermissionResource("active-work-order-times", Category = "Production", Module = "Tracking", ReadOnly = true)]
public sealed class ActiveWorkOrderTimesFeature
{
}
