/*
 * Wraps a single decimal quantity that defaults to zero when unset.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition;

public class WorkOrderPositionCutOffQuantityDto
{
    public decimal Quantity { get; set; }
}
