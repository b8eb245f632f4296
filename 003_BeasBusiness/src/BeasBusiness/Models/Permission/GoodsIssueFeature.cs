namespace BeasBusiness.Models.Permission;

/// <summary>
/// Manual single goods issue; Full Control posts the SAP goods issue.
/// </summary>
[PermissionResource(
    "goods-issue",
    Category = "Inventory",
    Module = "Inventory Transactions",
    Description = "Manual single goods issue — Full Control posts the SAP goods issue")]
public sealed class GoodsIssueFeature
{
}
