/*
 * Carries a work order BOM line to callers: its three key values and a subset of the
 * WorkOrderBomLineDB fields, without the project, dimensions, UDFs or base-document links.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderBomLine;

public class WorkOrderBomLineDto
{
    // key

    [Range(1, int.MaxValue)] public required int DocEntry { get; set; }
    /// <summary>
    /// Validation allows a LineNumber of 0, while DocEntry and BomLineId must be at least 1, and
    /// all three must be set because they are required.
    /// </summary>
    [Range(0, int.MaxValue)] public required int LineNumber { get; set; }
    [Range(1, int.MaxValue)] public required int BomLineId { get; set; }

    // attributes

    public string? ItemCode { get; set; }
    public string? PositionText { get; set; }
    public int? SortId { get; set; }
    public int? OperationId { get; set; }
    public bool Closed { get; set; }
    public decimal? StockQuantity { get; set; }
    public decimal? ConsumptionQuantity { get; set; }
    public decimal? QuantityPer { get; set; }
    public decimal? WasteQuantity { get; set; }
    public decimal? UnitConversionFactor { get; set; }
    public decimal? Scrap { get; set; }
    public decimal? BookedQuantity { get; set; }
    public string? WarehouseCode { get; set; }
    public string? BinCode { get; set; }
}
