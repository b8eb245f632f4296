namespace BeasBusiness.Models.Precalculation;

using System;

/// <summary>
/// One line of a precalculation's operation navigation: a work step, resource pick,
/// valid-from or valid-to row of WOR1.
/// </summary>
public class PrecalculationOperationPositionDto
{
    /// <summary>Precalculation id (OWOR.DocEntry).</summary>
    public required int PrecalculationId { get; set; }

    /// <summary>Line number (WOR1.LineId).</summary>
    public required int LineId { get; set; }

    /// <summary>Position (WOR1.U_ME_PositionMitX).</summary>
    public string? PositionText { get; set; }

    /// <summary>Operation type of the work step (WOR1.OpenEnd).</summary>
    public string? OperationType { get; set; }

    /// <summary>Description of the work step (WOR1.FullName).</summary>
    public string? Description { get; set; }

    /// <summary>Operation text for the order (WOR1.WorkText).</summary>
    public string? Instructions { get; set; }

    /// <summary>Operation code of the work step (WOR1.U_ME_Operation).</summary>
    public string? OperationCode { get; set; }

    /// <summary>Resource code of a resource pick row (WOR1.ResCode).</summary>
    public string? ResourceCode { get; set; }

    /// <summary>Stamping mandatory at worklog recording (WOR1.U_ME_StempNotGet).</summary>
    public bool StampingMandatory { get; set; }

    /// <summary>Revision of the master data read from (WOR1.Revision).</summary>
    public int? Revision { get; set; }

    /// <summary>Setup time used for calculation, minutes (WOR1.SetupTime).</summary>
    public decimal? SetupTimeCalculation { get; set; }

    /// <summary>Setup time from the resource capacity, minutes (WOR1.SetupTimeCap).</summary>
    public decimal? SetupTimeCapacity { get; set; }

    /// <summary>Type of the setup time, blank for the operation default (WOR1.SetupTimeTp).</summary>
    public string? SetupTimeType { get; set; }

    /// <summary>Unit time per piece used for calculation, minutes (WOR1.UnitTime).</summary>
    public decimal? UnitTime { get; set; }

    /// <summary>Type of the unit time, blank for the operation default (WOR1.UnitTimeTp).</summary>
    public string? UnitTimeType { get; set; }

    /// <summary>Auxiliary time per piece used for calculation, minutes (WOR1.LabourHours).</summary>
    public decimal? AuxiliaryTime { get; set; }

    /// <summary>Type of the auxiliary time, blank for the operation default (WOR1.LabourHoursTp).</summary>
    public string? AuxiliaryTimeType { get; set; }

    /// <summary>Main time lot-size proportion per piece, minutes (WOR1.MachineHours).</summary>
    public decimal? MainTime { get; set; }

    /// <summary>Type of the main time, blank for the operation default (WOR1.MachineHoursTp).</summary>
    public string? MainTimeType { get; set; }

    /// <summary>Type of the personnel costs, blank for the operation default (WOR1.LabourCostTp).</summary>
    public string? PersonnelCostType { get; set; }

    /// <summary>Quantity the setup times refer to (WOR1.TimesPer).</summary>
    public decimal? TimesPer { get; set; }

    /// <summary>Unit of times per (WOR1.UOMOfTimesPer).</summary>
    public int? TimeUnit { get; set; }

    /// <summary>Resource assignment of the work step.</summary>
    public string? ResourceAssignment { get; set; }

    /// <summary>Resource assignment capacity (WOR1.AssignmentQty).</summary>
    public decimal? ResourceAssignmentCount { get; set; }

    /// <summary>Employee use grade in percent (WOR1.PersonnelUsageProportion).</summary>
    public decimal? UtilizationFactor { get; set; }

    /// <summary>Work steps of the pick, set up, postprocessing (WOR1.WorkSteps).</summary>
    public decimal? WorkSteps { get; set; }

    /// <summary>Idle time (WOR1.IdleTime).</summary>
    public decimal? IdleTime { get; set; }

    /// <summary>Overlap or waiting time limit (WOR1.OverlapUnits).</summary>
    public decimal? OverlapLimit { get; set; }

    /// <summary>Scrap or reject rate used in the calculation (WOR1.ScrapFactor).</summary>
    public decimal? ScrapFactor { get; set; }

    /// <summary>Inspection plan (WOR1.QltyInspPlan).</summary>
    public string? QcInspectionPlan { get; set; }

    /// <summary>Labor times per piece, hours (WOR1.LaborTickets).</summary>
    public decimal? LaborTickets { get; set; }

    /// <summary>Active (WOR1.IsActive).</summary>
    public bool Active { get; set; }

    /// <summary>Valid from (WOR1.BeginDate).</summary>
    public DateTime? ValidFrom { get; set; }

    /// <summary>Valid to (WOR1.EndDate).</summary>
    public DateTime? ValidTo { get; set; }

    /// <summary>Material scrap rate, percent (WOR1.MaterialScrapRate).</summary>
    public decimal? MaterialScrapPercent { get; set; }

    /// <summary>Allowance rate, percent (WOR1.AllowanceRate).</summary>
    public decimal? AllowancePercent { get; set; }

    /// <summary>Recovery rate, percent (WOR1.RecoveryRate).</summary>
    public decimal? RecoveryPercent { get; set; }

    /// <summary>Performance rate, percent (WOR1.PerformanceRate).</summary>
    public decimal? PerformanceRatePercent { get; set; }

    /// <summary>Reporting unit displayed at worklog recording (WOR1.ReportUnit).</summary>
    public string? ReportUnit { get; set; }

    /// <summary>Reporting factor (WOR1.ReportFactor).</summary>
    public decimal? ReportFactor { get; set; }

    /// <summary>Personnel costs account separately (WOR1.IsSeperateLabourCost).</summary>
    public bool PersonnelCostSeparately { get; set; }

    /// <summary>Image path (WOR1.ImagePath).</summary>
    public string? Image { get; set; }

    /// <summary>Color of the pick cell (WOR1.ResColor).</summary>
    public int? Color { get; set; }

    /// <summary>User-defined field 1 (WOR1.U_UDF1).</summary>
    public string? Udf1 { get; set; }

    /// <summary>User-defined field 2 (WOR1.U_UDF2).</summary>
    public string? Udf2 { get; set; }

    /// <summary>User-defined field 3 (WOR1.U_UDF3).</summary>
    public string? Udf3 { get; set; }

    /// <summary>User-defined field 4 (WOR1.U_UDF4).</summary>
    public string? Udf4 { get; set; }

    /// <summary>Marginal setup costs (WOR1.U_ME_SetupCostMo).</summary>
    public decimal? SetupCostMarginal { get; set; }

    /// <summary>Full setup costs (WOR1.U_ME_SetupCostFu).</summary>
    public decimal? SetupCostFull { get; set; }

    /// <summary>Markup on marginal setup cost in percent (WOR1.U_ME_SetupCostMoZu).</summary>
    public decimal? SetupSurchargeMarginalPercent { get; set; }

    /// <summary>Markup on full setup cost in percent (WOR1.U_ME_SetupCostFuZu).</summary>
    public decimal? SetupSurchargeFullPercent { get; set; }

    /// <summary>Marginal unit costs (WOR1.U_ME_UnitCostMo).</summary>
    public decimal? UnitCostMarginal { get; set; }

    /// <summary>Full unit costs (WOR1.U_ME_UnitCostFu).</summary>
    public decimal? UnitCostFull { get; set; }

    /// <summary>Markup on marginal unit cost in percent (WOR1.U_ME_UnitCostMoZu).</summary>
    public decimal? UnitSurchargeMarginalPercent { get; set; }

    /// <summary>Markup on full unit cost in percent (WOR1.U_ME_UnitCostFuZu).</summary>
    public decimal? UnitSurchargeFullPercent { get; set; }

    /// <summary>Marginal auxiliary costs (WOR1.U_ME_HelpCostMo).</summary>
    public decimal? AuxiliaryCostMarginal { get; set; }

    /// <summary>Full auxiliary costs (WOR1.U_ME_HelpCostFu).</summary>
    public decimal? AuxiliaryCostFull { get; set; }

    /// <summary>Markup on marginal auxiliary cost in percent (WOR1.U_ME_HelpCostMoZu).</summary>
    public decimal? AuxiliarySurchargeMarginalPercent { get; set; }

    /// <summary>Markup on full auxiliary cost in percent (WOR1.U_ME_HelpCostFuZu).</summary>
    public decimal? AuxiliarySurchargeFullPercent { get; set; }

    /// <summary>Marginal main costs (WOR1.U_ME_MainCostMo).</summary>
    public decimal? MainCostMarginal { get; set; }

    /// <summary>Full main costs (WOR1.U_ME_MainCostFu).</summary>
    public decimal? MainCostFull { get; set; }

    /// <summary>Markup on marginal main cost in percent (WOR1.U_ME_MainCostMoZu).</summary>
    public decimal? MainSurchargeMarginalPercent { get; set; }

    /// <summary>Markup on full main cost in percent (WOR1.U_ME_MainCostFuZu).</summary>
    public decimal? MainSurchargeFullPercent { get; set; }

    /// <summary>Marginal personnel costs (WOR1.U_ME_LaborCostMo).</summary>
    public decimal? PersonnelCostMarginal { get; set; }

    /// <summary>Full personnel costs (WOR1.U_ME_LaborCostFu).</summary>
    public decimal? PersonnelCostFull { get; set; }

    /// <summary>Markup on marginal personnel cost in percent (WOR1.U_ME_APersonallKostMoZu).</summary>
    public decimal? PersonnelSurchargeMarginalPercent { get; set; }

    /// <summary>Markup on full personnel cost in percent (WOR1.U_ME_APersonallKostFuZu).</summary>
    public decimal? PersonnelSurchargeFullPercent { get; set; }

    /// <summary>Supplier of an external activity (WOR1.U_ME_KredKode).</summary>
    public string? SupplierCode { get; set; }

    /// <summary>External item number (WOR1.U_ME_ExterneArtikelNr).</summary>
    public string? ExternalItem { get; set; }

    /// <summary>Supplier purchase price (WOR1.U_ME_LiefEntgelt).</summary>
    public decimal? ExternalPrice { get; set; }

    /// <summary>Price per unit of material counted (WOR1.U_ME_StueckZenMEH).</summary>
    public decimal? PriceFactor { get; set; }

    /// <summary>Supplier's minimum order value (WOR1.U_ME_MinB).</summary>
    public decimal? MinimumPrice { get; set; }

    /// <summary>Transport cost (WOR1.U_ME_Zuschlag).</summary>
    public decimal? TransportPrice { get; set; }

    /// <summary>Transport lot size (WOR1.U_ME_TransportGroup).</summary>
    public int? TransportLotSize { get; set; }

    /// <summary>Purchase price currency as typed (WOR1.U_ME_Waehrung).</summary>
    public string? Currency { get; set; }

    /// <summary>Warehouse of the operation (WOR1.U_ME_LagerCode).</summary>
    public string? WarehouseCode { get; set; }

    /// <summary>Scale price-by-quantity quantity 1 (WOR1.U_ME_St01Menge).</summary>
    public decimal? ScaleQuantity1 { get; set; }

    /// <summary>Scale price-by-quantity quantity 2 (WOR1.U_ME_St02Menge).</summary>
    public decimal? ScaleQuantity2 { get; set; }

    /// <summary>Scale price-by-quantity quantity 3 (WOR1.U_ME_St03Menge).</summary>
    public decimal? ScaleQuantity3 { get; set; }

    /// <summary>Scale price-by-quantity quantity 4 (WOR1.U_ME_St04Menge).</summary>
    public decimal? ScaleQuantity4 { get; set; }

    /// <summary>Scale price-by-quantity price 1 (WOR1.U_ME_Preis01).</summary>
    public decimal? ScalePrice1 { get; set; }

    /// <summary>Scale price-by-quantity price 2 (WOR1.U_ME_Preis02).</summary>
    public decimal? ScalePrice2 { get; set; }

    /// <summary>Scale price-by-quantity price 3 (WOR1.U_ME_Preis03).</summary>
    public decimal? ScalePrice3 { get; set; }

    /// <summary>Scale price-by-quantity price 4 (WOR1.U_ME_Preis04).</summary>
    public decimal? ScalePrice4 { get; set; }

    /// <summary>Activated sections of the operation diagram (WOR1.ActivatedSections).</summary>
    public int? CostElements { get; set; }

    /// <summary>All times shown in the diagram (WOR1.StrUseAllTime).</summary>
    public bool AllTimesShown { get; set; }

    /// <summary>Not visible in the precalculation diagram (WOR1.Block).</summary>
    public bool InvisibleInPrecalculation { get; set; }

    /// <summary>For calculation only, no time fields (WOR1.WithoutTimesAnyway).</summary>
    public bool ValueOnlyInPrecalculation { get; set; }

    /// <summary>Block login with this work step (WOR1.U_ME_AnmeldungSperren).</summary>
    public bool BlockLogin { get; set; }

    /// <summary>Block closing with less quantity than planned here (WOR1.U_ME_KeinUbertragen).</summary>
    public bool BlockClosingWithLessQuantity { get; set; }

    /// <summary>Not visible in the post calculation diagram (WOR1.BlockPostCal).</summary>
    public bool InvisibleInPostCalculation { get; set; }

    /// <summary>Resource optimization in the diagram sequence (WOR1.ResourceLP).</summary>
    public bool ResourceOptimization { get; set; }

    /// <summary>Only active in an operation diagram condition (WOR1.Active).</summary>
    public string? ActiveCondition { get; set; }

    /// <summary>Condition active from quantity (WOR1.ActiveQuantityFrom).</summary>
    public int? ActiveQuantityFrom { get; set; }

    /// <summary>Condition active to quantity (WOR1.ActiveQuantityTo).</summary>
    public int? ActiveQuantityTo { get; set; }

    /// <summary>Work step is a slave of work step line (WOR1.SlaveOperationId).</summary>
    public int? SlaveOf { get; set; }

    /// <summary>Milestone (WOR1.Milestone).</summary>
    public string? Milestone { get; set; }

    /// <summary>Variants read from the operation definition (WOR1.VariantDefinition).</summary>
    public string? VariantDefinition { get; set; }

    /// <summary>External steps of the operation diagram (WOR1.IsExternal).</summary>
    public bool IsExternal { get; set; }

    /// <summary>Milestone steps of the operation diagram (WOR1.IsMilestone).</summary>
    public bool IsMilestone { get; set; }

    /// <summary>Times not entered in shop order calculation (WOR1.WithoutTimesAnyway).</summary>
    public bool WithoutTime { get; set; }
}
