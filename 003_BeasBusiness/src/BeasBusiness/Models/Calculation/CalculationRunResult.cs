/*
 * Pairs a batch calculation id with its Body text, which is empty by default.
 */
namespace BeasBusiness.Models.Calculation;

public class CalculationRunResult
{
    public int BatchCalculationId { get; set; }
    public string Body { get; set; } = string.Empty;
}
