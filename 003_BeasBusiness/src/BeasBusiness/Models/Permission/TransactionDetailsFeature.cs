namespace BeasBusiness.Models.Permission;

/// <summary>
/// Transaction details. Read-only marker resource.
/// </summary>
[PermissionResource("transaction-details", Category = "Production", Module = "Tracking", ReadOnly = true)]
public sealed class TransactionDetailsFeature
{
}
