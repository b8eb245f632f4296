/*
 * Holds the two material valuation values, each empty when unset, as also carried by the
 * calculation query and definition.
 */
namespace BeasBusiness.Models.Calculation;

public class CalculationSettings
{
    public string MaterialValuation { get; set; } = string.Empty;
    public string MaterialValuation2 { get; set; } = string.Empty;
}
