namespace BeasBusiness.Models.InventoryTransaction;

/// <summary>
/// One line of a PO-based goods receipt. Identifies the source line by <see cref="PurchaseOrderEntry"/>
/// and <see cref="PurchaseOrderLine"/> and carries the receipt quantity.
/// </summary>
public class GoodsReceiptPOLineRequestDto
{
    /// <summary>
    /// PurchaseOrderEntry and PurchaseOrderLine together pick the source PO line; neither alone is
    /// unique.
    /// </summary>
    public int PurchaseOrderEntry { get; set; }
    public int PurchaseOrderLine { get; set; }
    public string ItemDescription { get; set; }
    public string Version { get; set; }
    /// <summary>
    /// Warehouse, bin and batch may be empty and then fall back to the PO line's defaults.
    /// </summary>
    public string WarehouseCode { get; set; }
    public string BinCode { get; set; }
    public string BatchNumber { get; set; }

    /// <summary>Line quantity, or the pre-selected batch quantity when <see cref="BatchNumber"/> is set.</summary>
    public decimal Quantity { get; set; }
}
