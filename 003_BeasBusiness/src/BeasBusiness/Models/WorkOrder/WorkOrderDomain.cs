/*
 * Holds a reduced work-order shape with key, closed flag, dates and positions. Positions starts as
 * an empty list, so a new instance has a usable collection.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;

namespace BeasBusiness.Models.WorkOrder;

internal class WorkOrderDomain
{
    public required int DocEntry { get; set; }
    public bool Closed { get; set; }
    public DateTime? CreateDate { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public DateTime? ClosedDate { get; set; }
    public DateTime? StartDate { get; set; }
    public List<WorkOrderPositionDomain> Positions { get; set; } = [];
}
