namespace BeasBusiness.Models.Permission;

/// <summary>
/// Authorizes the write operations of the production requests pool.
/// </summary>
[PermissionResource(
    "production-requests",
    Category = "Production",
    Module = "MRP",
    Description = "Production requests — Full Control creates work orders, edits and deletes requests")]
public sealed class ProductionRequestsFeature
{
}
