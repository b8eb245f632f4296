namespace BeasBusiness.Models.Permission;

/// <summary>
/// Item Structure. Read-only marker resource.
/// </summary>
[PermissionResource("item-structure", Category = "Inventory", Module = "Items", ReadOnly = true)]
public sealed class ItemStructureFeature
{
}
