/*
 * One batch or serial number with its quantity and status, used in a goods movement's Batches
 * list.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    public class WorkOrderPositionMovementBatchDto
    {
        public string? BatchNumber { get; set; }

        public string? SerialNumber { get; set; }

        public decimal Quantity { get; set; }

        public string? BatchStatus { get; set; }
    }
}
