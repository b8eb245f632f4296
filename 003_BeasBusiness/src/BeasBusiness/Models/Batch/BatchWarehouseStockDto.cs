namespace BeasBusiness.Models.Batch;

/// <summary>
/// One flat per-(warehouse, batch position) row — the search-relevant
/// physical stock as BEAS sees it, the structured counterpart to the
/// per-warehouse BatchWarehouseDto matrix. The warehouse dimension name is a
/// separate concern (BatchWarehouseDto.WhsName).
/// </summary>
public class BatchWarehouseStockDto
{
    /// <summary>
    /// Unlike BatchStockDto, this carries no bin or RFID; it holds one row per warehouse and batch
    /// position.
    /// </summary>
    public required int AbsEntry { get; set; }

    public required string WhsCode { get; set; }

    public required string ItemCode { get; set; }

    /// <summary>SAP distribution number — the batch's internal designator and the search's BatchCode target.</summary>
    public required string DistNumber { get; set; }

    /// <summary>
    /// Physical stock only; there is no Reserved field here.
    /// </summary>
    public decimal Quantity { get; set; }

    public string? InventoryUoM { get; set; }

    /// <summary>
    /// Uses the same status codes as BatchStockDto.Status.
    /// </summary>
    public string? Status { get; set; }

    public string? MnfSerial { get; set; }

    public string? LotNumber { get; set; }

    public DateTime? InDate { get; set; }

    public DateTime? ExpDate { get; set; }
}
