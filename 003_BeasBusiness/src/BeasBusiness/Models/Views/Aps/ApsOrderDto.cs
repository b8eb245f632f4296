namespace BeasBusiness.Models.Views.Aps;

/// <summary>
/// One planned order per line (grid row = order line) with its planning state flags.
/// </summary>
public class ApsOrderDto
{
    /// <summary>
    /// Order and line together identify one row, since the grid shows one row per order line.
    /// </summary>
    public int DocEntry { get; set; }
    public int LineNumber { get; set; }
    public string? SalesOrder { get; set; }
    public string? Type { get; set; }
    public string? CustomerName { get; set; }
    /// <summary>
    /// Item code of the order position.
    /// </summary>
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? Version { get; set; }
    public decimal? Quantity { get; set; }
    public string? UnitOfMeasure { get; set; }
    public string? WarehouseCode { get; set; }
    public string? Priority { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public DateTime? DeliveryDate { get; set; }
    /// <summary>
    /// Planning state flags read from the order line and passed through unchanged.
    /// </summary>
    public bool Locked { get; set; }
    public bool Planned { get; set; }
    public bool Printed { get; set; }
    public bool Started { get; set; }
    /// <summary>Legacy "fixed start date" state.</summary>
    public bool StartFixed { get; set; }
    /// <summary>
    /// True when the end lies after the delivery date.
    /// </summary>
    public bool IsLate { get; set; }
}
