namespace BeasBusiness.Models.Maintenance.MaintenancePlan;

/// <summary>
/// How a maintenance plan's first due date is set from its start date (written from its caller,
/// MaintenancePlansService, which defaults a new plan to None).
/// </summary>
internal enum MaintenanceStartDisposition
{
    None = 0
}
