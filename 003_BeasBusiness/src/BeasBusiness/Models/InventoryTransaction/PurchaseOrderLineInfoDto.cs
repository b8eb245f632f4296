/*
 * Describes one purchase-order line for a receipt. It holds the order and line keys, vendor, item,
 * ordered and open quantity, unit, version, warehouse, the item's management flags and its pricing
 * code.
 */
namespace BeasBusiness.Models.InventoryTransaction;

public class PurchaseOrderLineInfoDto
{
    public int DocEntry { get; set; }
    public int DocNum { get; set; }
    public int LineNum { get; set; }
    public int LineNumber { get; set; }
    public string CardCode { get; set; } = "";
    public string CardName { get; set; }
    public string VendorReference { get; set; }
    public string ItemCode { get; set; } = "";
    public string ItemDescription { get; set; }
    /// <summary>
    /// Both quantities are non-nullable and read 0 when they are not set.
    /// </summary>
    public decimal OrderedQuantity { get; set; }
    public decimal OpenQuantity { get; set; }
    public string UoM { get; set; }
    public string Version { get; set; }
    public string WarehouseCode { get; set; }
    /// <summary>
    /// The three management flags default to false when they are not set.
    /// </summary>
    public bool VersionManaged { get; set; }
    public bool BatchManaged { get; set; }
    public bool SerialManaged { get; set; }
    /// <summary>Pricing code of the item; see <see cref="InventoryPricing"/>.</summary>
    public string Pricing { get; set; } = InventoryPricing.Average;
}
