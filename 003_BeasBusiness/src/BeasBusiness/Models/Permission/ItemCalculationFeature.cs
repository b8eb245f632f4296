namespace BeasBusiness.Models.Permission;

/// <summary>
/// Authorizes starting an item product cost calculation; Full Control runs a calculation.
/// </summary>
[PermissionResource(
    "calculation",
    Category = "Master Data",
    Module = "Items",
    Description = "Item cost calculation — Full Control runs a calculation")]
public sealed class ItemCalculationFeature
{
}
