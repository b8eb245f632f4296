namespace BeasBusiness.Models.Permission;

/// <summary>
/// Goods receipt PO against open purchase order lines.
/// </summary>
[PermissionResource(
    "goods-receipt-po",
    Category = "Planning",
    Module = "Material Management",
    Description = "Goods receipt PO — Full Control posts the SAP goods receipt PO against open purchase order lines")]
public sealed class GoodsReceiptPoFeature
{
}
