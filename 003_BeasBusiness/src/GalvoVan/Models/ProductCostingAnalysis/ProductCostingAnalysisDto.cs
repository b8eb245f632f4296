/*
 * Shapes the result of a product costing analysis for one document entry and line over a From–To
 * range. The root object holds three lists: detail rows, per-schema position totals that each
 * carry their own schema rows, and currency/date pairs for which no exchange rate was found. Costs
 * appear in marginal and full pairs, with planned figures beside the actual ones. Every list
 * property is initialized empty.
 */
using System.Collections.Generic;

namespace BeasBusiness.Models.ProductCostingAnalysis;

public class ProductCostingAnalysisDto
{
    public int DocEntry { get; set; }
    public int LineNumber { get; set; }
    public required string Type { get; set; }
    public required string Valuation { get; set; }
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public List<ProductCostingAnalysisLineDto> Lines { get; set; } = [];
    public List<ProductCostingAnalysisPositionDto> Positions { get; set; } = [];
    public List<ProductCostingAnalysisMissingRateDto> MissingExchangeRates { get; set; } = [];
}

/// <summary>
/// Names one currency and the date for which no exchange rate was available.
/// </summary>
public class ProductCostingAnalysisMissingRateDto
{
    public required string Currency { get; set; }
    public DateTime Date { get; set; }
}

/// <summary>
/// A detail row. Level and HasChildren describe where the row sits in a nested listing. Every
/// figure is nullable, so a row of one Kind can leave columns that do not apply to it empty.
/// </summary>
public class ProductCostingAnalysisLineDto
{
    public required string Kind { get; set; }
    public int Level { get; set; }
    public int LineNumber { get; set; }
    public int PositionId { get; set; }
    public string? ItemCode { get; set; }
    public string? Description { get; set; }
    public DateTime? BookedFrom { get; set; }
    public DateTime? BookedTo { get; set; }
    public string? PositionText { get; set; }
    public string? Unit { get; set; }
    public string? ResourceId { get; set; }
    public string? OperationId { get; set; }
    public string? PersonnelId { get; set; }
    public string? PersonnelName { get; set; }
    public bool External { get; set; }
    public bool HasChildren { get; set; }
    public decimal? Quantity { get; set; }
    public decimal? QuantityComplete { get; set; }
    public decimal? PlannedQuantity { get; set; }
    /// <summary>
    /// Actual costs come in marginal/full pairs for total, material, labour and production. The
    /// Planned block starting at PlannedCostMarginal mirrors them, with minutes, for comparison.
    /// </summary>
    public decimal? CostMarginal { get; set; }
    public decimal? CostFull { get; set; }
    public decimal? MaterialMarginal { get; set; }
    public decimal? MaterialFull { get; set; }
    public decimal? LabourMarginal { get; set; }
    public decimal? LabourFull { get; set; }
    public decimal? ProductionMarginal { get; set; }
    public decimal? ProductionFull { get; set; }
    public decimal? Minutes { get; set; }
    public decimal? Use { get; set; }
    public decimal? PlannedCostMarginal { get; set; }
    public decimal? PlannedCostFull { get; set; }
    public decimal? PlannedMaterialMarginal { get; set; }
    public decimal? PlannedMaterialFull { get; set; }
    public decimal? PlannedLabourMarginal { get; set; }
    public decimal? PlannedLabourFull { get; set; }
    public decimal? PlannedProductionMarginal { get; set; }
    public decimal? PlannedProductionFull { get; set; }
    public decimal? PlannedMinutes { get; set; }
}

/// <summary>
/// Totals for one line and schema. Unlike the detail rows, every amount is non-nullable, so an
/// unset value reads as zero. An External pair sits next to material, labour and production.
/// </summary>
public class ProductCostingAnalysisPositionDto
{
    public int LineNumber { get; set; }
    public required string SchemaId { get; set; }
    public decimal PlannedQuantity { get; set; }
    public decimal ActualQuantity { get; set; }
    public decimal MaterialMarginal { get; set; }
    public decimal MaterialFull { get; set; }
    public decimal LabourMarginal { get; set; }
    public decimal LabourFull { get; set; }
    public decimal ProductionMarginal { get; set; }
    public decimal ProductionFull { get; set; }
    public decimal ExternalMarginal { get; set; }
    public decimal ExternalFull { get; set; }
    public decimal Minutes { get; set; }
    public decimal PlannedMaterialMarginal { get; set; }
    public decimal PlannedMaterialFull { get; set; }
    public decimal PlannedLabourMarginal { get; set; }
    public decimal PlannedLabourFull { get; set; }
    public decimal PlannedProductionMarginal { get; set; }
    public decimal PlannedProductionFull { get; set; }
    public decimal PlannedExternalMarginal { get; set; }
    public decimal PlannedExternalFull { get; set; }
    public decimal PlannedMinutes { get; set; }
    public decimal JournalTotal { get; set; }
    public List<ProductCostingAnalysisSchemaLineDto> SchemaLines { get; set; } = [];
}

/// <summary>
/// One row of the costing schema applied to a position. Sort, Kind, Reference, SumRange and Color
/// are nullable integers. Each row pairs planned and actual marginal/full values with minutes, a
/// journal sum, percentages and lot values.
/// </summary>
public class ProductCostingAnalysisSchemaLineDto
{
    public int? Sort { get; set; }
    public string? Description { get; set; }
    public int? Kind { get; set; }
    public int? Reference { get; set; }
    public int? SumRange { get; set; }
    public int? Color { get; set; }
    public decimal? PlannedMarginal { get; set; }
    public decimal? PlannedFull { get; set; }
    public decimal? ActualMarginal { get; set; }
    public decimal? ActualFull { get; set; }
    public decimal? PlannedMinutes { get; set; }
    public decimal? ActualMinutes { get; set; }
    public decimal? JournalSum { get; set; }
    public decimal? MarginalPercent { get; set; }
    public decimal? FullPercent { get; set; }
    public decimal? MarginalLotValue { get; set; }
    public decimal? FullLotValue { get; set; }
}
