/*
 * Marker class carrying the read-only "so-to-po" permission resource, under Production and Sales.
 */
namespace BeasBusiness.Models.Permission;

[PermissionResource("so-to-po", Category = "Production", Module = "Sales", ReadOnly = true)]
public sealed class SoToPoFeature
{
}
