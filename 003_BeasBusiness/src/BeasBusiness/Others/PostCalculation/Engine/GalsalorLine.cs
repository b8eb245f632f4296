/*
 * Describes one display row with identifying data such as document entry, line number, item,
 * resource and personnel, display hints such as bitmap, color and visible time, and nullable
 * actual and planned quantities, costs and minutes. Most numeric setters pass the value through
 * Round6 or Round2 before storing it, so what is read back has already been processed. A null
 * assignment is not rejected but flows into those helpers like any other value.
 */
using System;
using BeasBusiness.Others.Precalculation.Engine;

namespace BeasBusiness.Others.PostCalculation.Engine;

internal sealed class GalsalorLine
{
    public int Kind { get; set; }
    public int Level { get; set; }
    public int DocEntry { get; set; }
    public int LineNumber { get; set; }
    public int PositionId { get; set; }
    public string? ItemCode { get; set; }
    public string? Description { get; set; }
    public string? PositionText { get; set; }
    public string? DrawingNumber { get; set; }
    public string? Unit { get; set; }
    public string? ResourceId { get; set; }
    public string? OperationId { get; set; }
    public string? PersonnelId { get; set; }
    public string? PersonnelName { get; set; }
    public string? ProcurementMethod { get; set; }
    public bool External { get; set; }
    public string? Bitmap { get; set; }
    public int? Color { get; set; }
    public bool HasChildren { get; set; }
    public string? VisibleTime { get; set; }
    public DateTime? BookedFrom { get; set; }
    public DateTime? BookedTo { get; set; }
    public string? MarginalInfo { get; set; }
    public string? FullInfo { get; set; }

    /// <summary>
    /// Quantity, QuantityComplete, Yield and the cost amounts go through Round6, so a value
    /// assigned here is read back as whatever Pb.Round(value, 6) returned for it.
    /// </summary>
    public decimal? Quantity { get => field; set => field = Round6(value); }
    public decimal? QuantityComplete { get => field; set => field = Round6(value); }
    public decimal? Yield { get => field; set => field = Round6(value); }
    /// <summary>
    /// PlannedQuantity is the one nullable decimal here with a plain auto-property, so it is stored
    /// exactly as assigned.
    /// </summary>
    public decimal? PlannedQuantity { get; set; }
    public decimal? CostMarginal { get => field; set => field = Round6(value); }
    public decimal? CostFull { get => field; set => field = Round6(value); }
    public decimal? MaterialMarginal { get => field; set => field = Round6(value); }
    public decimal? MaterialFull { get => field; set => field = Round6(value); }
    public decimal? LabourMarginal { get => field; set => field = Round6(value); }
    public decimal? LabourFull { get => field; set => field = Round6(value); }
    public decimal? ProductionMarginal { get => field; set => field = Round6(value); }
    public decimal? ProductionFull { get => field; set => field = Round6(value); }
    /// <summary>
    /// Minutes and PlannedMinutes use Round2, passing 2 instead of 6 to Pb.Round, unlike the cost
    /// fields around them.
    /// </summary>
    public decimal? Minutes { get => field; set => field = Round2(value); }
    public decimal? PlannedCostMarginal { get => field; set => field = Round6(value); }
    public decimal? PlannedCostFull { get => field; set => field = Round6(value); }
    public decimal? PlannedMaterialMarginal { get => field; set => field = Round6(value); }
    public decimal? PlannedMaterialFull { get => field; set => field = Round6(value); }
    public decimal? PlannedLabourMarginal { get => field; set => field = Round6(value); }
    public decimal? PlannedLabourFull { get => field; set => field = Round6(value); }
    public decimal? PlannedProductionMarginal { get => field; set => field = Round6(value); }
    public decimal? PlannedProductionFull { get => field; set => field = Round6(value); }
    public decimal? PlannedMinutes { get => field; set => field = Round2(value); }

    /// <summary>
    /// Both helpers only forward to Pb.Round with a fixed second argument; changing either number
    /// changes every property that uses that helper.
    /// </summary>
    private static decimal? Round6(decimal? value) => Pb.Round(value, 6);
    private static decimal? Round2(decimal? value) => Pb.Round(value, 2);
}
