namespace BeasBusiness.Models.Permission;

/// <summary>
/// Authorizes the shared production planning pool; Full Control shares planning
/// scenarios with every planner.
/// </summary>
[PermissionResource(
    "planning-pool",
    Category = "Planning",
    Module = "Material Management",
    Description = "Production planning pool — Full Control shares planning scenarios with every planner")]
public sealed class PlanningPoolFeature
{
}
