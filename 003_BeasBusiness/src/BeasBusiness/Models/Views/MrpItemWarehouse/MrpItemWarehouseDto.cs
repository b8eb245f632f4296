namespace BeasBusiness.Models.Views.MrpItemWarehouse;

/// <summary>
/// Warehouse row of the MRP item master, mirrors the egg lifter "itemWarehouses":
/// the raw material master data sheet of one item in one MRP scenario copy, enriched
/// with the warehouse attributes of the item warehouse evaluation.
/// </summary>
public class MrpItemWarehouseDto
{
    /// <summary>
    /// Scenario copy the warehouse row belongs to; with ItemCode and WhsCode it identifies the row.
    /// </summary>
    public int ScenarioId { get; set; }

    public required string ItemCode { get; set; }

    public required string WhsCode { get; set; }

    public string? WhsName { get; set; }

    /// <summary>
    /// Nullable quantities stay null when the scenario copy has no value, as opposed to zero stock.
    /// </summary>
    public decimal? OnHand { get; set; }

    public decimal? MinStock { get; set; }

    public decimal? MaxStock { get; set; }

    /// <summary>Unit of the item in this warehouse.</summary>
    public string? Uom { get; set; }

    /// <summary>Committed quantity of the MRP item master.</summary>
    public decimal? IsCommitted { get; set; }

    /// <summary>On order quantity from supply/demand lines, from the item master import if the scenario was not calculated yet.</summary>
    public decimal? OnOrder { get; set; }

    /// <summary>Already and not yet realized work order receipts of the origin step.</summary>
    public decimal WoReceipt { get; set; }

    /// <summary>Already and not yet realized work order issues of the origin step.</summary>
    public decimal WoIssue { get; set; }

    /// <summary>
    /// Minimum order quantity; null if it is not set in the item master.
    /// </summary>
    public decimal? MinOrder { get; set; }

    /// <summary>Inventory locked in SAP, for the warnings in the tile.</summary>
    public bool InventoryLocked { get; set; }

    /// <summary>Warehouse locked in SAP.</summary>
    public bool WarehouseLocked { get; set; }

    /// <summary>Beas warehouse type name, e.g. Consignment stock.</summary>
    public string? WarehouseType { get; set; }

    /// <summary>
    /// Whether the warehouse takes part in reservation.
    /// </summary>
    public bool ForReservation { get; set; }

    /// <summary>
    /// Whether the warehouse takes part in production.
    /// </summary>
    public bool ForProduction { get; set; }

    /// <summary>Symbolic icon name of the Beas egg model.</summary>
    public string? Icon { get; set; }

    /// <summary>Color code of the Beas egg model.</summary>
    public int? Color { get; set; }
}
