namespace BeasBusiness.Models.AvailableToPromise;

// Available-to-promise request. ItemCode / Version / Warehouse / Variant default to empty strings.
public class AvailableToPromiseQuery
{
    public string ItemCode { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to 1, so a request that omits the quantity asks about a single unit.
    /// </summary>
    public decimal Quantity { get; set; } = 1;
    public string Warehouse { get; set; } = string.Empty;
    public string Variant { get; set; } = string.Empty;
}
