/*
 * One stock reservation by warehouse, bin, batch or serial number, with an optional quantity.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition;

public class WorkOrderPositionDemandStockDto
{
    public string? WarehouseCode { get; set; }
    public string? BinCode { get; set; }
    public string? BatchNumber { get; set; }
    public string? SerialNumber { get; set; }
    public decimal? Quantity { get; set; }
}
