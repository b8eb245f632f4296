/*
 * Marker class carrying the read-only "material-requirements" permission resource, under
 * Production and MRP.
 */
namespace BeasBusiness.Models.Permission;

[PermissionResource("material-requirements", Category = "Production", Module = "MRP", ReadOnly = true)]
public sealed class MaterialRequirementsFeature
{
}
