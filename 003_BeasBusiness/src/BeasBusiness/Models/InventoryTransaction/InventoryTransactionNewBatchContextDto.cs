namespace BeasBusiness.Models.InventoryTransaction;

/// <summary>
/// Receipt/movement facts already on the form when the new-batch intake search template
/// is built. Passed into those templates as a template parameter. Every field is optional.
/// </summary>
public class InventoryTransactionNewBatchContextDto
{
    /// <summary><c>FORM_MODE</c>.</summary>
    public string ReceiptType { get; set; }

    /// <summary>
    /// Each fact is null when the form does not yet know it.
    /// </summary>
    public string WarehouseCode { get; set; }
    public decimal? Quantity { get; set; }
    /// <summary>
    /// PurchaseOrderEntry and PurchaseOrderLine apply only to PO-based receipts.
    /// </summary>
    public int? PurchaseOrderEntry { get; set; }
    public int? PurchaseOrderLine { get; set; }
    public string Version { get; set; }
    public string CardCode { get; set; }
    public int? WorkOrderId { get; set; }
    public int? WorkOrderPositionId { get; set; }
    public int? BomLineId { get; set; }
}
