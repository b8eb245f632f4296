/*
 * Outward shapes for work order material. WorkOrderMaterialDto describes one material line of a
 * work order position, identified by DocEntry, LineNumber and BomLineId, with item, planning,
 * quantity, unit, cost, user-field and audit values. WorkOrderMaterialIssueRequestDto carries one
 * issue of a quantity from a warehouse. WorkOrderMaterialIssueResultDto reports whether the issue
 * happened, the reason when it did not, and the resulting booked and open quantities. No class
 * here computes anything, and only the three ids carry validation attributes.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

public class WorkOrderMaterialDto
{
    /// <summary>
    /// DocEntry must be at least 1, while LineNumber and BomLineId may be 0; a DocEntry of 0 fails
    /// validation.
    /// </summary>
    [Range(1, int.MaxValue)]
    public required int DocEntry { get; set; }
    [Range(0, int.MaxValue)]
    public required int LineNumber { get; set; }
    [Range(0, int.MaxValue)]
    public required int BomLineId { get; set; }

    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? DrawingNumber { get; set; }

    public string? RawMaterialId { get; set; }
    public string? MatchCode { get; set; }
    public string? Group { get; set; }
    public int? Number { get; set; }
    public string? Project { get; set; }
    public string? PositionText { get; set; }
    public int? SortId { get; set; }
    public int? ToLineNumber { get; set; }
    public string? BbdOption { get; set; }
    public int? OriginalPositionId { get; set; }
    public string? DinStandard { get; set; }

    public string? PhantomAssemblyGroup { get; set; }
    public int? PhantomAssemblyGroupPosition { get; set; }
    public decimal? PhantomAssemblyGroupQuantity { get; set; }
    public int? OperationId { get; set; }

    /// <summary>
    /// Closed and HasSubassembly are plain bools, so an unset value reads as false rather than
    /// unknown.
    /// </summary>
    public bool Closed { get; set; }
    public decimal? StockQuantity { get; set; }
    public decimal? ConsumptionQuantity { get; set; }
    public decimal? QuantityPer { get; set; }
    public decimal? WasteQuantity { get; set; }
    public decimal? UnitConversionFactor { get; set; }
    public decimal? Scrap { get; set; }
    public int? RoundType { get; set; }
    public int? RoundDecimals { get; set; }
    public int? DontBookScrap { get; set; }
    public decimal? Dimension1 { get; set; }
    public decimal? Dimension2 { get; set; }
    public decimal? Dimension3 { get; set; }
    public string? Version { get; set; }
    public int? ColorId { get; set; }
    public string? StatusIcon { get; set; }

    public decimal? InputQuantity { get; set; }
    public string? InputUnit { get; set; }
    public decimal? InputFactor { get; set; }
    public decimal? ScrapPercent { get; set; }
    public decimal? WasteQuantityWarehouse { get; set; }
    public string? ConsumptionUnit { get; set; }
    public string? WarehouseUnit { get; set; }
    public decimal? TotalQuantityWarehouseUnit { get; set; }
    public decimal? Density { get; set; }
    public string? Form { get; set; }
    public string? PlanningMethod { get; set; }
    /// <summary>
    /// The name is kept as spelled; with default serialization it is also the JSON property name,
    /// so renaming it breaks clients.
    /// </summary>
    public int? PlaningSysNoSubMaterial { get; set; }
    public int? OnlyReservation { get; set; }
    public decimal? RestChargeOff { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public int? ProjectUid { get; set; }
    public string? Provided { get; set; }

    public decimal? MaterialCost { get; set; }
    public decimal? MarginalCostSurcharge { get; set; }
    public decimal? FullCostSurcharge { get; set; }
    public string? ShortVariant { get; set; }
    public int? Vri { get; set; }

    public string? UserText { get; set; }
    public string? Info { get; set; }
    /// <summary>
    /// Fifteen free string slots; nothing here gives them a meaning or a length limit.
    /// </summary>
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? UDF5 { get; set; }
    public string? UDF6 { get; set; }
    public string? UDF7 { get; set; }
    public string? UDF8 { get; set; }
    public string? UDF9 { get; set; }
    public string? UDF10 { get; set; }
    public string? UDF11 { get; set; }
    public string? UDF12 { get; set; }
    public string? UDF13 { get; set; }
    public string? UDF14 { get; set; }
    public string? UDF15 { get; set; }

    public decimal? BookedQuantity { get; set; }
    public bool HasSubassembly { get; set; }
    public string? WarehouseCode { get; set; }
    public string? BinCode { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// Request to issue material to a work order position.
/// </summary>
public class WorkOrderMaterialIssueRequestDto
{
    /// <summary>
    /// Defaults to 0, and no attribute rejects zero or negative quantities, so any such check has
    /// to happen where the request is handled.
    /// </summary>
    public decimal Quantity { get; set; }
    public string? WarehouseCode { get; set; }
    public DateTime? DocumentDate { get; set; }
    public string? ProjectCode { get; set; }
    public string? CostCenter { get; set; }
    public string? EntryReason { get; set; }
}

/// <summary>
/// Result of an attempt to issue material to a work order position.
/// </summary>
public class WorkOrderMaterialIssueResultDto
{
    /// <summary>
    /// Issued defaults to false, so a result that is never filled in reads as not issued.
    /// </summary>
    public bool Issued { get; set; }

    public string? ReasonKey { get; set; }
    public string? ReasonDetail { get; set; }

    /// <summary>
    /// Nullable, so a result can be reported without a document number.
    /// </summary>
    public int? DocumentEntry { get; set; }

    public decimal Quantity { get; set; }
    public string? WarehouseCode { get; set; }

    /// <summary>
    /// BookedQuantity and OpenQuantity are non-nullable and read 0 when not set.
    /// </summary>
    public decimal BookedQuantity { get; set; }
    public decimal OpenQuantity { get; set; }
}
