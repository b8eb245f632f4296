/*
 * Groups everything shown for one item's inventory view into a single object: an item card with
 * totals, one stock row per warehouse, blocked and in-production totals, and lists of reservations
 * and consumption. Every list starts empty and every non-nullable string starts as an empty
 * string, so a freshly created object serializes with empty arrays rather than nulls.
 * BinLocationStockDto is a separate per-bin row that carries its own WarehouseCode.
 */
namespace BeasBusiness.Models.InventoryHistory;

public class InventoryHistoryDto
{
    /// <summary>
    /// Starts as an empty card so callers can fill its fields without creating it first.
    /// </summary>
    public ItemInfoCardDto ItemInfo { get; set; } = new();
    public List<WarehouseStockDto> WarehouseStock { get; set; } = [];
    public decimal BlockedStock { get; set; }
    public decimal OnProductionFromWorkOrders { get; set; }
    public List<ReservationSummaryDto> Reservations { get; set; } = [];
    public List<ConsumptionHistoryDto> ConsumptionHistory { get; set; } = [];
}

public class ItemInfoCardDto
{
    public string ItemCode { get; set; } = string.Empty;
    public string ItemName { get; set; } = string.Empty;
    public string? ItemGroup { get; set; }
    public string? UnitOfMeasure { get; set; }
    public decimal OnHand { get; set; }
    public decimal OnOrder { get; set; }
    public decimal Committed { get; set; }
    public decimal Reserved { get; set; }
    public decimal Available { get; set; }
    public decimal MinStock { get; set; }
    public decimal MaxStock { get; set; }
    public string? ProcurementMethod { get; set; }
    public string? Disposition { get; set; }
    public bool ManageBatchNumbers { get; set; }
    public bool ManageSerialNumbers { get; set; }
    public string? PictureName { get; set; }
}

public class WarehouseStockDto
{
    public string WarehouseCode { get; set; } = string.Empty;
    public string? WarehouseName { get; set; }
    public decimal OnHand { get; set; }
    public decimal OnOrder { get; set; }
    public decimal Committed { get; set; }
    public decimal CommittedFromProduction { get; set; }
    public decimal OnOrderFromProduction { get; set; }
    public decimal Reservations { get; set; }
    public decimal Locked { get; set; }
    public decimal Available { get; set; }
    public decimal MinStock { get; set; }
    public decimal MaxStock { get; set; }
    public decimal MinOrder { get; set; }
    public bool HasBinLocations { get; set; }
}

/// <summary>
/// WarehouseCode and AbsEntry are kept on each row, so bin quantities can be grouped by warehouse
/// or identified by entry number.
/// </summary>
public class BinLocationStockDto
{
    public string BinCode { get; set; } = string.Empty;
    public string WarehouseCode { get; set; } = string.Empty;
    public int AbsEntry { get; set; }
    public decimal OnHandQty { get; set; }
}
