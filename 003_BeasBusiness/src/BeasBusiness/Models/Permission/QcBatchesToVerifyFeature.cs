namespace BeasBusiness.Models.Permission;

/// <summary>
/// QC Batches to Verify. Read-only marker resource.
/// </summary>
[PermissionResource("qc-batches-to-verify", Category = "Quality Control", Module = "Quality Orders", ReadOnly = true)]
public sealed class QcBatchesToVerifyFeature
{
}
