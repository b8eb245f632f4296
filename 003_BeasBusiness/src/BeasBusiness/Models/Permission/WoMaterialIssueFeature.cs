namespace BeasBusiness.Models.Permission;

/// <summary>
/// Authorizes work order material issue; Full Control assigns stock and posts the SAP goods issue.
/// </summary>
[PermissionResource(
    "wo-material-issue",
    Category = "Production",
    Module = "Operations",
    Description = "Work order material issue — Full Control assigns stock and posts the SAP goods issue")]
public sealed class WoMaterialIssueFeature
{
}
