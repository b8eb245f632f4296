/*
 * Carries one open purchase-order line: DocEntry and LineNum alongside DocNum and LineNumber, plus
 * vendor, item, open quantity, unit, warehouse and ship date.
 */
namespace BeasBusiness.Models.InventoryTransaction;

public class OpenPurchaseOrderLineDto
{
    public int DocEntry { get; set; }
    public int LineNum { get; set; }
    public int DocNum { get; set; }
    public int LineNumber { get; set; }
    public string CardCode { get; set; }
    public string? CardName { get; set; }
    public string? VendorReference { get; set; }
    public string? DrawingNumber { get; set; }
    public string ItemCode { get; set; }
    public string? ItemDescription { get; set; }
    /// <summary>
    /// OpenQuantity is nullable here, while PurchaseOrderLineInfoDto.OpenQuantity is not.
    /// </summary>
    public decimal? OpenQuantity { get; set; }
    public string? UoM { get; set; }
    public string? WarehouseCode { get; set; }
    public DateTime? ShipDate { get; set; }
}
