namespace BeasBusiness.Others.PostCalculation.Engine;

/// <summary>
/// One article's standard unit cost, split into its material, labour and surcharge parts,
/// each as a marginal and a full cost.
/// </summary>
internal sealed record GalsalorStandardCost(
    decimal MaterialMarginal,
    decimal MaterialFull,
    decimal LabourMarginal,
    decimal LabourFull,
    decimal SurchargeMarginal,
    decimal SurchargeFull);
