/*
 * Reports whether a work order may be dispatched, with its blocker and reason key,
 * capacity-planning settings, proposed dates and position count.
 */
namespace BeasBusiness.Models.WorkOrder;

public class WorkOrderDispatchCheckDto
{
    public bool CanDispatch { get; set; }
    public WorkOrderDispatchBlocker Blocker { get; set; }
    public string? ReasonKey { get; set; }
    public bool CapacityPlanningActive { get; set; }
    public bool ScheduleAutomatically { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int PositionCount { get; set; }
}
