namespace BeasBusiness.Models.Permission;

/// <summary>
/// Inventory Movements. Read-only marker resource.
/// </summary>
[PermissionResource("inventory-movements", Category = "Inventory", Module = "Analytics", ReadOnly = true)]
public sealed class InventoryMovementsFeature
{
}
