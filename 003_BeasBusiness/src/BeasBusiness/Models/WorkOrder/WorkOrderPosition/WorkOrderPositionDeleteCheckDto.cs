/*
 * Outcome of a delete check: whether deletion is allowed, the blocker, a reason key and the
 * affected lines.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition;

public class WorkOrderPositionDeleteCheckDto
{
    public bool CanDelete { get; set; }
    public WorkOrderPositionDeleteBlocker Blocker { get; set; }
    public string? ReasonKey { get; set; }
    public List<int> AffectedLineNumbers { get; set; } = new();
}
