/*
 * Carries a work order material position. Only DocEntry, LineNumber and BomLineId are required and
 * range-checked through data annotations. The other fields carry no annotations here, although the
 * domain Validate enforces length caps, a required ItemCode, the PlanningMethod letter set and
 * cost limits on them. The DTO also holds values that the domain type lacks, such as units,
 * phantom assembly group data, booked quantity, a subassembly flag and created and modified
 * stamps.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

public class WorkOrderMaterialDto
{
    [Range(1, int.MaxValue)]
    public required int DocEntry { get; set; }

    [Range(0, int.MaxValue)]
    public required int LineNumber { get; set; }

    /// <summary>
    /// Zero is accepted, and the domain type puts no range on BomLineId.
    /// </summary>
    [Range(0, int.MaxValue)]
    public required int BomLineId { get; set; }

    /// <summary>
    /// Optional here, although the domain Validate rejects a null or blank ItemCode.
    /// </summary>
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? DrawingNumber { get; set; }
    public string? RawMaterialId { get; set; }
    public string? MatchCode { get; set; }
    public string? Group { get; set; }
    /// <summary>
    /// Number, ToLineNumber, BbdOption, OriginalPositionId, DinStandard and the phantom assembly
    /// group fields have no counterpart in WorkOrderMaterialDomain.
    /// </summary>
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
    public string? PhantomAssemblyGroupUom { get; set; }
    public int? OperationId { get; set; }

    /// <summary>
    /// A non-nullable bool, so it is false unless set.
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
    /// <summary>
    /// ConsumptionUnit, WarehouseUnit and TotalQuantityWarehouseUnit exist only on the DTO.
    /// </summary>
    public string? ConsumptionUnit { get; set; }
    public string? WarehouseUnit { get; set; }
    public decimal? TotalQuantityWarehouseUnit { get; set; }
    public decimal? Density { get; set; }
    public string? Form { get; set; }
    /// <summary>
    /// No annotation limits this value, while the domain accepts only null, empty, or one of K, A,
    /// B, S, O, V, T.
    /// </summary>
    public string? PlanningMethod { get; set; }
    public int? PlaningSysNoSubMaterial { get; set; }
    public int? OnlyReservation { get; set; }
    public decimal? RestChargeOff { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public int? ProjectUid { get; set; }
    public string? Provided { get; set; }
    /// <summary>
    /// Unbounded here, while the domain rejects any cost whose magnitude is 10^13 or more.
    /// </summary>
    public decimal? MaterialCost { get; set; }
    public decimal? MarginalCostSurcharge { get; set; }
    public decimal? FullCostSurcharge { get; set; }
    /// <summary>
    /// ShortVariant, Vri and Provided have no counterpart in the domain type.
    /// </summary>
    public string? ShortVariant { get; set; }
    public int? Vri { get; set; }
    public string? UserText { get; set; }
    public string? Info { get; set; }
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
    /// <summary>
    /// BookedQuantity and HasSubassembly exist only on the DTO, while WarehouseCode and BinCode
    /// below also appear in the domain type.
    /// </summary>
    public decimal? BookedQuantity { get; set; }
    public bool HasSubassembly { get; set; }
    public string? WarehouseCode { get; set; }
    public string? BinCode { get; set; }
    /// <summary>
    /// The created and modified stamps and user names exist only on the DTO.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
