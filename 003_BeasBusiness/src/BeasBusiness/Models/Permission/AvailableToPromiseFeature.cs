/*
 * Marker class carrying the read-only "available-to-promise" permission resource, under Production
 * and Sales.
 */
namespace BeasBusiness.Models.Permission;

[PermissionResource("available-to-promise", Category = "Production", Module = "Sales", ReadOnly = true)]
public sealed class AvailableToPromiseFeature
{
}
