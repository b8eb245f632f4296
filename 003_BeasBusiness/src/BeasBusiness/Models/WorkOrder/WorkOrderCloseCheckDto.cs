/*
 * Holds the result of checking whether a work order may close, with its blocker, reason key and
 * open line numbers.
 */
namespace BeasBusiness.Models.WorkOrder;

public class WorkOrderCloseCheckDto
{
    public bool CanClose { get; set; }
    public bool RequiresConfirmation { get; set; }
    public WorkOrderCloseBlocker Blocker { get; set; }
    public string? ReasonKey { get; set; }
    public List<int> OpenLineNumbers { get; set; } = new();
}
