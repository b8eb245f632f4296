/*
 * Describes one demand on a work order position, with reserved and open quantities, ship date,
 * deliveries and stock reservations.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition;

public class WorkOrderPositionDemandDto
{
    public int DocEntry { get; set; }
    public int? DocNum { get; set; }
    public int? VisOrder { get; set; }
    public string? CardCode { get; set; }
    public string? CardName { get; set; }
    public decimal? ReservedQuantity { get; set; }
    public decimal? OpenQuantity { get; set; }
    public string? UnitOfMeasure { get; set; }
    public DateTime? ShipDate { get; set; }
    public bool Closed { get; set; }
    /// <summary>
    /// BaseType defaults to an empty string and both lists start empty, so none of them is null on
    /// a new instance.
    /// </summary>
    public string BaseType { get; set; } = string.Empty;

    public List<WorkOrderPositionDemandDeliveryDto> Deliveries { get; set; } = new();
    public List<WorkOrderPositionDemandStockDto> StockReservations { get; set; } = new();
}
