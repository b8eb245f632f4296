namespace BeasBusiness.Models.Permission;

/// <summary>
/// Production Cockpit dashboard. Read-only marker resource.
/// </summary>
[PermissionResource("cockpit", Category = "Production", Module = "Dashboards", ReadOnly = true)]
public sealed class CockpitFeature
{
}
