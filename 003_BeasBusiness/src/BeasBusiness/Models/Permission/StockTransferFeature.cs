namespace BeasBusiness.Models.Permission;

/// <summary>
/// Manual stock transfer; Full Control posts the SAP stock transfer.
/// </summary>
[PermissionResource(
    "stock-transfer",
    Category = "Inventory",
    Module = "Inventory Transactions",
    Description = "Manual stock transfer — Full Control posts the SAP stock transfer")]
public sealed class StockTransferFeature
{
}
