namespace BeasBusiness.Models.Permission;

/// <summary>
/// Manual goods receipt; Full Control posts the SAP goods receipt.
/// </summary>
[PermissionResource(
    "goods-receipt",
    Category = "Inventory",
    Module = "Inventory Transactions",
    Description = "Manual goods receipt — Full Control posts the SAP goods receipt")]
public sealed class GoodsReceiptFeature
{
}
