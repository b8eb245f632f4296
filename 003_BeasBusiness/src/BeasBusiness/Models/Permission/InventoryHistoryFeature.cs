namespace BeasBusiness.Models.Permission;

/// <summary>
/// Inventory History. Read-only marker resource.
/// </summary>
[PermissionResource("inventory-history", Category = "Inventory", Module = "Analytics", ReadOnly = true)]
public sealed class InventoryHistoryFeature
{
}
