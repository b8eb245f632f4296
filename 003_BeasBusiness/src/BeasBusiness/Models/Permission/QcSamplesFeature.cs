namespace BeasBusiness.Models.Permission;

/// <summary>
/// QC Samples. Read-only marker resource.
/// </summary>
[PermissionResource("qc-samples", Category = "Quality Control", Module = "Quality Orders", ReadOnly = true)]
public sealed class QcSamplesFeature
{
}
