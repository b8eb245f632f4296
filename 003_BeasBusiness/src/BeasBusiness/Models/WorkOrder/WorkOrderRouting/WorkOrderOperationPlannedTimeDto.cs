namespace BeasBusiness.Models.WorkOrder.WorkOrderRouting;

/// <summary>
/// Planned minutes per operation, matched by PosId; null means no time is planned.
/// </summary>
public class WorkOrderOperationPlannedTimeDto
{
    public int PosId { get; set; }
    public decimal? PlannedMinutes { get; set; }
}
