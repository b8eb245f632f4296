namespace BeasBusiness.Models.Permission;

/// <summary>
/// Internal and external maintenance, the two views over the maintenance objects that the
/// maintenance controllers, plans, histories, components and service calls are granted by.
/// </summary>
[PermissionResource("internal-maintenance", Category = "Service", Module = "Maintenance",
    Description = "Internal maintenance — Full Control creates, changes and deletes")]
public sealed class InternalMaintenanceFeature
{
}

[PermissionResource("external-maintenance", Category = "Service", Module = "Maintenance",
    Description = "External maintenance — Full Control creates, changes and deletes")]
public sealed class ExternalMaintenanceFeature
{
}
