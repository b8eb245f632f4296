namespace BeasBusiness.Models.InventoryTransaction;

// Parallel to MultipleGoodsReceiptRequestDto: one document holding several issue lines.
public class MultipleGoodsIssueRequestDto
{
    /// <summary>
    /// Header work-order ids apply to the whole document, so every line shares one work-order link.
    /// </summary>
    public string TransactionType { get; set; }
    public int? WorkOrderId { get; set; }
    public int? WorkOrderPositionId { get; set; }
    public int? BomLineId { get; set; }
    public DateTime? DocumentDate { get; set; }
    public string Reference { get; set; }
    /// <summary>
    /// Starts as an empty list, so a request with no lines is an empty list rather than null.
    /// </summary>
    public List<GoodsIssueLineRequestDto> Lines { get; set; } = new();
}

/// <summary>
/// One issue line; it carries no work-order ids of its own, as these come from the header.
/// </summary>
public class GoodsIssueLineRequestDto
{
    public string ItemCode { get; set; } = "";
    public string ItemDescription { get; set; }
    public string Version { get; set; }
    public string WarehouseCode { get; set; }
    public string BinCode { get; set; }
    // RFID is what tells two pallets of the same item apart, since a batch code is only
    // unique per item.
    public string Rfid { get; set; }
    /// <summary>
    /// Batch together with RFID pins the exact stock to take.
    /// </summary>
    public string BatchNumber { get; set; }
    public decimal Quantity { get; set; }
    public string Notes { get; set; }
    public string ProjectCode { get; set; }
    public string CostCenter { get; set; }
}
