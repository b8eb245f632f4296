namespace BeasBusiness.Models.UnitOfMeasure;

/// <summary>
/// Arguments of a unit-of-measure quantity conversion.
/// </summary>
public class QtyConversionRequest
{
    /// <summary>
    /// Both unit codes are required; the conversion runs from FromUom into ToUom.
    /// </summary>
    public required string FromUom { get; set; }
    public required string ToUom { get; set; }
    /// <summary>Dimensions; needed only when the unit group declares them.</summary>
    public decimal? Length { get; set; }
    public decimal? Width { get; set; }
    public decimal? Height { get; set; }
    /// <summary>Raw material density (volume to mass conversion).</summary>
    public decimal? Density { get; set; }
    /// <summary>Unit group entry.</summary>
    public int? UgpEntry { get; set; }
    /// <summary>
    /// Quantity to convert; it defaults to zero when omitted.
    /// </summary>
    public decimal Quantity { get; set; }
}

/// <summary>
/// Result of the conversion: <see cref="Factor"/> is the raw factor, <see cref="Quantity"/> the converted quantity.
/// </summary>
public class QtyConversionResult
{
    /// <summary>False when no conversion factor exists.</summary>
    public bool Defined { get; set; } = true;
    /// <summary>
    /// Quantity is the request quantity times Factor, e.g. 3 with factor 1000 gives 3000.
    /// </summary>
    public decimal Factor { get; set; }
    public decimal Quantity { get; set; }
}

/// <summary>
/// Decimal places per unit; null when none is set.
/// </summary>
public class UnitDecimalsDto
{
    public required string UomCode { get; set; }
    /// <summary>
    /// Null means no decimal places are set, which differs from zero places.
    /// </summary>
    public decimal? Decimals { get; set; }
}
