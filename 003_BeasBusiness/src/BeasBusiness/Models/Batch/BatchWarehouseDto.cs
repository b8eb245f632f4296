namespace BeasBusiness.Models.Batch;

/// <summary>
/// Warehouse breakdown of one batch — one entry per warehouse the batch is in.
/// Feeds the detail dialog's warehouse matrix; WhsName is null when the SAP
/// dimension lookup misses.
/// </summary>
public class BatchWarehouseDto
{
    /// <summary>
    /// Defaults to an empty string rather than null, so an unset warehouse serialises as "".
    /// </summary>
    public string WhsCode { get; set; } = "";


    /// <summary>
    /// Null when the SAP warehouse lookup finds no match; fall back to WhsCode for display.
    /// </summary>
    public string? WhsName { get; set; }

    public decimal Quantity { get; set; }

    /// <summary>Inventory unit of measure of the batch in this warehouse.</summary>
    public string? InventoryUoM { get; set; }
}
