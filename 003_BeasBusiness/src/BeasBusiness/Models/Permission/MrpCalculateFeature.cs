namespace BeasBusiness.Models.Permission;

/// <summary>
/// Authorizes running an MRP calculation; Full Control starts a calculation.
/// </summary>
[PermissionResource(
    "mrp-calculate",
    Category = "Planning",
    Module = "Material Management",
    Description = "MRP run — Full Control starts a calculation")]
public sealed class MrpCalculateFeature
{
}
