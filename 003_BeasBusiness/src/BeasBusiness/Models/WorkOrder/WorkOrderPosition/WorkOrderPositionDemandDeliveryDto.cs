/*
 * Describes one delivery line against a demand, with its warehouse, batch or serial number and
 * quantity; DocEntry and LineNum are non-nullable.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition;

public class WorkOrderPositionDemandDeliveryDto
{
    public int DocEntry { get; set; }
    public int? DocNum { get; set; }
    public int LineNum { get; set; }
    public DateTime? DocDate { get; set; }
    public string? WarehouseCode { get; set; }
    public string? BatchNumber { get; set; }
    public string? SerialNumber { get; set; }
    public decimal? Quantity { get; set; }
}
