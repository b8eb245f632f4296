namespace BeasBusiness.Models.Permission;

/// <summary>
/// Authorizes work order allocation; Full Control assigns stock and posts the SAP stock
/// transfer to a staging warehouse.
/// </summary>
[PermissionResource(
    "wo-allocation",
    Category = "Production",
    Module = "Operations",
    Description = "Work order allocation — Full Control assigns stock and posts the SAP stock transfer to a staging warehouse")]
public sealed class WoAllocationFeature
{
}
