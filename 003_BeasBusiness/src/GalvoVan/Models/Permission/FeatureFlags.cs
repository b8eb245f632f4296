namespace BeasBusiness.Models.Permission;

/// <summary>
/// Virtual permission for cross-resource capability checks that are not backed
/// by any mutable resource helper. Read-only.
/// </summary>
[PermissionResource("resource-groups-analysis",
    Category = "Analytics",
    Module = "Resources",
    ReadOnly = true)]
public sealed class ResourceGroupsAnalysisFeature
{
}

/// <summary>
/// Not marked ReadOnly, unlike the analysis feature above, so it is checked like a writable
/// resource.
/// </summary>
[PermissionResource("admin.home-settings",
    Category = "Admin",
    Module = "Customization",
    Description = "Home page settings")]
public sealed class AdminHomeSettingsFeature
{
}
