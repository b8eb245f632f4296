/*
 * Keeps one cost type identifier, fixed at construction, with settable planned and actual totals
 * for marginal, full, their additional parts and minutes. Every value starts at zero and is stored
 * exactly as assigned, with no rounding step.
 */
namespace BeasBusiness.Others.PostCalculation.Engine;

internal sealed class GalsalorCostType
{
    public GalsalorCostType(string id) => Id = id;
    public string Id { get; }
    public decimal PlannedMarginal { get; set; }
    public decimal PlannedFull { get; set; }
    public decimal PlannedMarginalAdditional { get; set; }
    public decimal PlannedFullAdditional { get; set; }
    public decimal PlannedMinutes { get; set; }
    public decimal ActualMarginal { get; set; }
    public decimal ActualFull { get; set; }
    public decimal ActualMarginalAdditional { get; set; }
    public decimal ActualFullAdditional { get; set; }
    public decimal ActualMinutes { get; set; }
}
