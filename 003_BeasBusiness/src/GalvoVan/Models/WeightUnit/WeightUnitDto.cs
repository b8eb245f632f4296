namespace BeasBusiness.Models.WeightUnit;

/// <summary>
/// Display shape of a weight unit of measure.
/// </summary>
public class WeightUnitDto
{
    /// <summary>
    /// Numeric weight-unit code from <c>OWGT.UnitCode</c>.
    /// </summary>
    public short Code { get; set; }

    /// <summary>
    /// Descriptive name; null for missing source data.
    /// </summary>
    public string? Name { get; set; }
}
