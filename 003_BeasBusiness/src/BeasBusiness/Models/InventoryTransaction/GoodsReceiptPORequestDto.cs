namespace BeasBusiness.Models.InventoryTransaction;

/// <summary>
/// Request for a goods receipt PO against one or more purchase order lines.
/// <see cref="Lines"/> mirrors <see cref="MultipleGoodsReceiptRequestDto"/>.
/// </summary>
public class GoodsReceiptPORequestDto
{
    /// <summary>
    /// Null dates are left for the posting to default.
    /// </summary>
    public DateTime? DocumentDate { get; set; }
    public DateTime? TaxDate { get; set; }
    public string VendorReference { get; set; }
    public string Comments { get; set; }
    /// <summary>
    /// Starts as an empty list, so a request with no lines deserializes to an empty list rather
    /// than null.
    /// </summary>
    public List<GoodsReceiptPOLineRequestDto> Lines { get; set; } = new();
}
