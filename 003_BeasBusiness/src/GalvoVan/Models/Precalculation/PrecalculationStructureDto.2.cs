/*
 * Read-only outward shape of one precalculation structure node. Every column of
 * PrecalculationStructureDB has a property of the same name here, so a mapping can copy them name
 * by name. Only two kinds of types change: Level and LineType widen from short to int, and Active
 * turns from a nullable short into a plain bool. The properties are grouped by meaning rather than
 * in table order, with Din, MaterialGroup and RawMaterial moved next to MaterialCost. Without the
 * string lengths and precisions of the entity, no limits are declared on the values it carries.
 */
namespace BeasBusiness.Models.Precalculation;

/// <summary>
/// One node of a <see cref="PrecalculationStructureDB"/> tree (read-only).
/// </summary>
public class PrecalculationStructureDto
{
    /// <summary>
    /// The two parts of the composite key stay required, so a node can always be matched back to
    /// its row.
    /// </summary>
    public required int PrecalculationId { get; set; }
    public required int BuchnrId { get; set; }

    public int? Level { get; set; }
    public int? LineType { get; set; }
    public string? BitmapName { get; set; }
    public int? Color { get; set; }
    public int? Position { get; set; }
    public string? PositionText { get; set; }

    public string? ItemCode { get; set; }
    public string? Description { get; set; }
    public string? Info { get; set; }
    public string? MatchCode { get; set; }
    public string? DrawingNumber { get; set; }

    /// <summary>
    /// Decimal values carry whatever the entity read, up to six places, with no precision declared
    /// here.
    /// </summary>
    public decimal? Quantity { get; set; }
    public string? Unit { get; set; }
    public decimal? InputQuantity { get; set; }
    public string? InputUnit { get; set; }

    public decimal? UseFactor { get; set; }

    public string? OperationCode { get; set; }
    public string? ResourceCode { get; set; }
    public string? CostCenter { get; set; }

    public decimal? SetupTime { get; set; }
    public decimal? ProcessTime { get; set; }
    public decimal? TotalTime { get; set; }

    public decimal? FullCostPerUnit { get; set; }
    public decimal? MarginalCostPerUnit { get; set; }
    public decimal? FullCostValue { get; set; }

    public string? Din { get; set; }
    public string? MaterialGroup { get; set; }
    public string? RawMaterial { get; set; }
    public decimal? MaterialCost { get; set; }

    public int? RoundType { get; set; }
    public int? CostArea { get; set; }

    public decimal? SchemaValue { get; set; }
    public decimal? SchemaValueMarginal { get; set; }

    public decimal? LaborMachineCost { get; set; }
    public decimal? LaborMachineCostMarginal { get; set; }

    public decimal? CostOfGoodsSold { get; set; }
    public decimal? CostOfGoodsSoldMarginal { get; set; }

    public string? CostElementKind { get; set; }
    public decimal? PurchasePrice { get; set; }

    public string? EvaluationProcessing { get; set; }
    public decimal? OperationMarginalCost { get; set; }
    public decimal? OperationFullCost { get; set; }

    public decimal? TrGk { get; set; }
    public decimal? TnGk { get; set; }
    public decimal? ThGk { get; set; }
    public decimal? PGk { get; set; }
    public decimal? TrVk { get; set; }
    public decimal? TnVk { get; set; }
    public decimal? ThVk { get; set; }
    public decimal? PVk { get; set; }
    public decimal? Tges1 { get; set; }

    public decimal? TransportPrice { get; set; }

    /// <summary>
    /// Unlike the entity, Active cannot be null here, so a missing value arrives as either true or
    /// false depending on the mapping.
    /// </summary>
    public bool Active { get; set; }
    public DateTime? ValidFrom { get; set; }
    /// <summary>
    /// Validity bounds stay nullable, so an unset date passes through as null rather than a default
    /// date.
    /// </summary>
    public DateTime? ValidTo { get; set; }
    public string? Version { get; set; }
    public string? ShortVariant { get; set; }
}
