/*
 * Holds one set of actual and planned figures: quantities, minutes, and material, labour,
 * production, material surcharge and external amounts, each with a marginal and a full variant.
 * Every setter passes the assigned value through Pb.D6 and stores that result, so a read returns
 * the processed value rather than the raw one. Copy gives a second, independent set of the same
 * values that a caller can change without touching the original.
 */
using BeasBusiness.Others.Precalculation.Engine;

namespace BeasBusiness.Others.PostCalculation.Engine;

internal sealed class GalsalorFigures
{
    /// <summary>
    /// The field keyword names the property's own backing field; the getter returns it unchanged,
    /// and all processing happens on assignment only.
    /// </summary>
    public decimal Quantity { get => field; set => field = Pb.D6(value); }
    public decimal ReceiptQuantity { get => field; set => field = Pb.D6(value); }
    public decimal CostFull { get => field; set => field = Pb.D6(value); }
    public decimal CostMarginal { get => field; set => field = Pb.D6(value); }
    public decimal Minutes { get => field; set => field = Pb.D6(value); }
    public decimal MaterialMarginal { get => field; set => field = Pb.D6(value); }
    public decimal MaterialFull { get => field; set => field = Pb.D6(value); }
    public decimal LabourMarginal { get => field; set => field = Pb.D6(value); }
    public decimal LabourFull { get => field; set => field = Pb.D6(value); }
    public decimal ProductionMarginal { get => field; set => field = Pb.D6(value); }
    public decimal ProductionFull { get => field; set => field = Pb.D6(value); }
    public decimal MaterialSurchargeFull { get => field; set => field = Pb.D6(value); }
    public decimal MaterialSurchargeMarginal { get => field; set => field = Pb.D6(value); }
    public decimal ExternalFull { get => field; set => field = Pb.D6(value); }
    public decimal ExternalMarginal { get => field; set => field = Pb.D6(value); }
    public decimal PlannedMinutes { get => field; set => field = Pb.D6(value); }
    public decimal PlannedMaterialMarginal { get => field; set => field = Pb.D6(value); }
    public decimal PlannedMaterialFull { get => field; set => field = Pb.D6(value); }
    public decimal PlannedLabourMarginal { get => field; set => field = Pb.D6(value); }
    public decimal PlannedLabourFull { get => field; set => field = Pb.D6(value); }
    public decimal PlannedProductionMarginal { get => field; set => field = Pb.D6(value); }
    public decimal PlannedProductionFull { get => field; set => field = Pb.D6(value); }
    public decimal PlannedMaterialSurchargeFull { get => field; set => field = Pb.D6(value); }
    public decimal PlannedMaterialSurchargeMarginal { get => field; set => field = Pb.D6(value); }
    public decimal PlannedExternalFull { get => field; set => field = Pb.D6(value); }
    public decimal PlannedExternalMarginal { get => field; set => field = Pb.D6(value); }

    /// <summary>
    /// MemberwiseClone copies every backing field directly, bypassing the setters, so Pb.D6 is not
    /// applied again; since all fields are decimals, the clone shares no state with the source.
    /// </summary>
    public GalsalorFigures Copy() => (GalsalorFigures)MemberwiseClone();
}
