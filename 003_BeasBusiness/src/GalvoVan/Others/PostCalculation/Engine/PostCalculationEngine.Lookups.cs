/*
 * Immutable record pairing marginal and full surcharges, each as percent and value.
 */
namespace BeasBusiness.Others.PostCalculation.Engine;

/// <summary>
/// Any of the four amounts may be null.
/// </summary>
internal sealed record GalsalorGroupSurcharge(
    decimal? MarginalPercent,
    decimal? FullPercent,
    decimal? MarginalValue,
    decimal? FullValue
);
