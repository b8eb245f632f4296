/*
 * Groups a reserved serial number with its quantity, open quantity and allocation records;
 * SerialNumber and Allocations start empty, not null.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    public class WorkOrderPositionSerialReservationDto
    {
        public string SerialNumber { get; set; } = string.Empty;
        public List<WorkOrderPositionSerialAllocationDto> Allocations { get; set; } = new();
        public decimal? Quantity { get; set; }
        public decimal? OpenQuantity { get; set; }
    }
}
