/*
 * Plain holder for the settings of a batch calculation identified by BatchCalculationId. It has
 * the schema, valuation, warehouse, version, variant and one-step fields of CalculationRunQuery,
 * without the item, lot size, display, configuration and user fields.
 */
namespace BeasBusiness.Models.Calculation;

public class CalculationDefinition
{
    public int BatchCalculationId { get; set; }
    public string CalculationSchema { get; set; } = string.Empty;
    public string MaterialValuation { get; set; } = string.Empty;
    public string MaterialValuation2 { get; set; } = string.Empty;
    public string Warehouse { get; set; } = string.Empty;
    public string IVersion { get; set; } = string.Empty;
    public string Variant { get; set; } = string.Empty;
    public bool OneStep { get; set; }
}
