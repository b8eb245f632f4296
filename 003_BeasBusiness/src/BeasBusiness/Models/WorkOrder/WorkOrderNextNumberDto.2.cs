/*
 * Holds the next work-order number: the suggested value, the current counter and the highest
 * number in use.
 */
namespace BeasBusiness.Models.WorkOrder;

public class WorkOrderNextNumberDto
{
    public int Suggested { get; set; }
    public int Current { get; set; }
    public int HighestInUse { get; set; }
}
