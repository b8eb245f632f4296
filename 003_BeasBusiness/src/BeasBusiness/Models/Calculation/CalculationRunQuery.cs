/*
 * Input for one calculation run. Strings default to empty rather than null, DisplayPer defaults to
 * 1, and CurrentUser falls back to the literal System when the caller sets none.
 */
namespace BeasBusiness.Models.Calculation;

public class CalculationRunQuery
{
    public string ItemCode { get; set; } = string.Empty;
    public decimal LotSize { get; set; }
    public string CalculationSchema { get; set; } = string.Empty;
    public string MaterialValuation { get; set; } = string.Empty;
    public string MaterialValuation2 { get; set; } = string.Empty;
    public int DisplayPer { get; set; } = 1;
    public string Warehouse { get; set; } = string.Empty;
    public string IVersion { get; set; } = string.Empty;
    public string Variant { get; set; } = string.Empty;
    public string ProductConfiguration { get; set; } = string.Empty;
    public bool OneStep { get; set; }

    public string CurrentUser { get; set; } = "System";
}
