namespace BeasBusiness.Models.Permission;

/// <summary>
/// Authorizes operations in the purchase requests pool.
/// </summary>
[PermissionResource(
    "purchase-requests",
    Category = "Planning",
    Module = "Material Management",
    Description = "Purchase requests — Full Control edits, adds, deletes requests and creates SAP purchase documents")]
public sealed class PurchaseRequestsFeature
{
}
