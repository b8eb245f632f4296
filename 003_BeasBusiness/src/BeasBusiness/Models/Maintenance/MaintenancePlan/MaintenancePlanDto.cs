namespace BeasBusiness.Models.Maintenance.MaintenancePlan;

/// <summary>
/// Carries no audit fields; BaseObjectType and BaseObjectId have no column in MaintenancePlanDB.
/// </summary>
public class MaintenancePlanDto
{
    public required int MaintenanceNumber { get; set; }
    public required string PlanId { get; set; }
    public int? Active { get; set; }
    public string? Remarks { get; set; }
    public int? SortId { get; set; }
    public string? BaseObjectType { get; set; }
    public string? BaseObjectId { get; set; }
}
