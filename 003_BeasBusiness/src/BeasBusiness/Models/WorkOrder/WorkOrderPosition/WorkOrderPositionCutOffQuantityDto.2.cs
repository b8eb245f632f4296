/*
 * Request or response body that holds one decimal Quantity for a work order position.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    public class WorkOrderPositionCutOffQuantityDto
    {
        public decimal Quantity { get; set; }
    }
}
