namespace BeasBusiness.Models.Views.ItemSupplier;

/// <summary>
/// One row per supplier catalog number for an item.
/// </summary>
public class ItemSupplierDto
{
    /// <summary>
    /// Item, card code, kind and catalog number are all required, so each row names one catalog
    /// number of one supplier for one item.
    /// </summary>
    public required string ItemCode { get; set; }
    public required string CardCode { get; set; }
    public string? CardName { get; set; }
    public required string Kind { get; set; }
    public required string CatalogNumber { get; set; }
    public string? CatalogDescription { get; set; }
    /// <summary>
    /// Marks the default catalog entry among an item's rows.
    /// </summary>
    public bool IsDefault { get; set; }
}
