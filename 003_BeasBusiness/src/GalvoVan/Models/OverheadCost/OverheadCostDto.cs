/*
 * Carries an overhead cost line across the API, including the key, Question and audit stamps that
 * OverheadCostDomain lacks. Here Type is nullable and Designation is required. The flag columns
 * that the table stores as strings or ints appear here as bool?. OverheadCostSaveAsNameDto pairs a
 * SaveAs code with a display name.
 */
namespace BeasBusiness.Models.OverheadCost;

public class OverheadCostDto
{
    /// <summary>
    /// Corresponds to the BUCHNR_ID primary key.
    /// </summary>
    public int BuchNrId { get; set; }
    public string? SchemaId { get; set; }
    public int? SortOrder { get; set; }
    public required string Designation { get; set; }
    /// <summary>
    /// Nullable here, though the domain needs a value in 200..299 or 2.
    /// </summary>
    public short? Type { get; set; }
    /// <summary>
    /// Required in the table but optional here.
    /// </summary>
    public string? Question { get; set; }
    public decimal? Value { get; set; }
    public decimal? MarginalCostPercent { get; set; }
    public decimal? FullCostPercent { get; set; }
    public decimal? MarketCostPercent { get; set; }
    public decimal? MarginalCostValue { get; set; }
    public decimal? FullCostValue { get; set; }
    public decimal? MarginalCostPerPiece { get; set; }
    public decimal? FullCostPerPiece { get; set; }
    public decimal? MarketCostValue { get; set; }
    public int? PercentReference { get; set; }
    public int? PercentReferenceToFixed { get; set; }
    public int? PercentDiscountSurcharge { get; set; }
    public int? AccountDebit { get; set; }
    public string? AccountMarginalCost { get; set; }
    public string? AccountFullCost { get; set; }
    public string? AccountManufacturing { get; set; }
    public string? AccountWip { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public short? SumRange { get; set; }
    public short? Reference { get; set; }
    public string? TimeTypeIdOrGroup { get; set; }
    public bool? PrecalculationDefault { get; set; }
    public string? Bitmap { get; set; }
    public int? Color { get; set; }
    public int? SaveAs { get; set; }
    public int? ScriptId { get; set; }
    public decimal? Price1 { get; set; }
    public decimal? Price2 { get; set; }
    public decimal? Price3 { get; set; }
    public decimal? Price4 { get; set; }
    public bool? CalculateInPrecalculation { get; set; }
    public bool? CalculateInPostcalculation { get; set; }
    public decimal? TimeTarget { get; set; }
    public decimal? TimeActual { get; set; }
    public string? SumPriceType { get; set; }
    public bool? VisibleTime { get; set; }
    /// <summary>
    /// Read-only audit stamps with no matching domain fields.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// Code corresponds to the integer SaveAs values that OverheadCostDomain validates.
/// </summary>
public class OverheadCostSaveAsNameDto
{
    public int Code { get; set; }
    public string? Name { get; set; }
}
