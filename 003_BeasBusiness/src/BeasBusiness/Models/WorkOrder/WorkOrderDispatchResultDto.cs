/*
 * Holds the dispatch outcome: whether scheduling happened, a reason key and detail, the resulting
 * dates, and counts of positions and operations scheduled.
 */
namespace BeasBusiness.Models.WorkOrder;

public class WorkOrderDispatchResultDto
{
    public bool Scheduled { get; set; }
    public string? ReasonKey { get; set; }
    public string? ReasonDetail { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int PositionsScheduled { get; set; }
    public int OperationsScheduled { get; set; }
}
