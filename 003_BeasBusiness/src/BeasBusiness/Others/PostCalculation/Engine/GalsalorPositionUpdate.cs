/*
 * Carries one position's line number, level, sort key and figures in init-only members; the
 * required ones must be set in the object initializer, while PlannedQuantity and both surcharges
 * default to zero.
 */
namespace BeasBusiness.Others.PostCalculation.Engine;

internal sealed class GalsalorPositionUpdate
{
    public required int LineNumber { get; init; }
    public required int Level { get; init; }
    public decimal PlannedQuantity { get; init; }
    public required string StructureSort { get; init; }
    public required GalsalorFigures Figures { get; init; }
    public decimal PlannedMaterialSurchargeMarginal { get; init; }
    public decimal PlannedMaterialSurchargeFull { get; init; }
}
