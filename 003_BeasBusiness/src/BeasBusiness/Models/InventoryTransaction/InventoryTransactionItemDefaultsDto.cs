/*
 * Holds an item's defaults for an inventory transaction: its names and units, default warehouse
 * and version, which managements apply, and its dimensions, density and pricing.
 */
namespace BeasBusiness.Models.InventoryTransaction;

public class InventoryTransactionItemDefaultsDto
{
    public string ItemCode { get; set; } = "";
    public string ItemName { get; set; }
    public string InventoryUoM { get; set; }
    public string DefaultWarehouse { get; set; }
    public string DefaultVersion { get; set; }
    public bool VersionManaged { get; set; }
    public bool BatchManaged { get; set; }
    public bool SerialManaged { get; set; }
    public string ConsumptionUoM { get; set; }
    /// <summary>
    /// UoMGroupEntry is nullable, so an item without a unit group reads null rather than 0.
    /// </summary>
    public int? UoMGroupEntry { get; set; }

    /// <summary>
    /// The item's dimensions, its density and its pricing code.
    /// </summary>
    public decimal? Length { get; set; }
    public decimal? Width { get; set; }
    public decimal? Height { get; set; }
    public decimal? Density { get; set; }
    /// <summary>
    /// Pricing starts empty, unlike PurchaseOrderLineInfoDto.Pricing, which starts at
    /// InventoryPricing.Average.
    /// </summary>
    public string Pricing { get; set; } = "";
}
