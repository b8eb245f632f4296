namespace BeasBusiness.Models.Permission;

/// <summary>
/// Batch Tracing. Read-only marker resource.
/// </summary>
[PermissionResource("batch-tracing", Category = "Inventory", Module = "Batches", ReadOnly = true)]
public sealed class BatchTracingFeature
{
}
