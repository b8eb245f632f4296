namespace BeasBusiness.Models.Permission;

/// <summary>
/// Read-only marker resource for the product cost of an item: cost breakdown and
/// recalculation preview.
/// </summary>
[PermissionResource(
    "product-cost",
    Category = "Analytics",
    Module = "Items",
    Description = "Product cost of an item — cost breakdown and recalculation preview",
    ReadOnly = true)]
public sealed class ProductCostFeature
{
}
