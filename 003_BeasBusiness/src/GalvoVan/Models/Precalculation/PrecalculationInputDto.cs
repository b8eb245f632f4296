/*
 * Data shapes for a precalculation feature: a wide position record, schema result rows, capability
 * and flag sets, and small request bodies for paste, insert, complete and sales-price actions. The
 * only logic is PrecalculationScaleStepDto.FromLine. It merges one structure line with parallel
 * arrays of quantities and sales prices into four scale steps, and derives margin figures for each
 * step. A position carries its scale steps and routing options as lists that start empty. The
 * change result keeps an exception object out of JSON and exposes its code and reason as plain
 * strings.
 */
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Precalculation;

/// <summary>
/// PrecalculationId and LineId are C# required members, so every object initializer must set both.
/// Most other fields are nullable, so a missing value stays distinct from zero or an empty string.
/// </summary>
public class PrecalculationPositionDto
{
    public required int PrecalculationId { get; set; }
    public required int LineId { get; set; }
    public int? Level { get; set; }
    public string? CostElementKind { get; set; }
    public bool IsAssembly { get; set; }
    public string? PositionText { get; set; }
    public bool Change { get; set; }
    public bool Optional { get; set; }
    public string? ItemCode { get; set; }
    public string? Version { get; set; }
    public int? Revision { get; set; }
    public string? Description { get; set; }
    public string? DrawingNumber { get; set; }
    public decimal? InputQuantity { get; set; }
    public string? InputUnit { get; set; }
    public decimal? InputFactor { get; set; }
    public decimal? QuantityPer { get; set; }
    public decimal? Quantity { get; set; }
    public string? Unit { get; set; }
    public decimal? FixedQuantitySurcharge { get; set; }
    public decimal? ScrapPercent { get; set; }
    public int? RoundType { get; set; }
    public int? RoundDecimals { get; set; }
    public string? RoutingPosition { get; set; }
    public decimal? Length { get; set; }
    public decimal? Width { get; set; }
    public decimal? Height { get; set; }
    public string? BomItemCode { get; set; }
    public string? RoutingId { get; set; }
    public string? WarehouseCode { get; set; }
    public string? BinCode { get; set; }
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidTo { get; set; }
    public bool DontPostScrap { get; set; }
    public string? BreakdownVariant { get; set; }
    public string? Image { get; set; }
    public int? Color { get; set; }
    public decimal? PurchasePrice { get; set; }
    public string? SupplierCode { get; set; }
    public int? BlanketAgreement { get; set; }
    /// <summary>
    /// Eight quantity and price pairs are stored flat here. FromLine does not read them; it takes
    /// its quantities and prices from separate arrays and produces four steps.
    /// </summary>
    public decimal? ScaleQuantity1 { get; set; }
    public decimal? ScaleQuantity2 { get; set; }
    public decimal? ScaleQuantity3 { get; set; }
    public decimal? ScaleQuantity4 { get; set; }
    public decimal? ScaleQuantity5 { get; set; }
    public decimal? ScaleQuantity6 { get; set; }
    public decimal? ScaleQuantity7 { get; set; }
    public decimal? ScaleQuantity8 { get; set; }
    public decimal? ScalePrice1 { get; set; }
    public decimal? ScalePrice2 { get; set; }
    public decimal? ScalePrice3 { get; set; }
    public decimal? ScalePrice4 { get; set; }
    public decimal? ScalePrice5 { get; set; }
    public decimal? ScalePrice6 { get; set; }
    public decimal? ScalePrice7 { get; set; }
    public decimal? ScalePrice8 { get; set; }
    public string? Info { get; set; }
    public string? AdditionalText { get; set; }
    public string? VariantDefinition { get; set; }
    public string? Udf1 { get; set; }
    public string? Udf2 { get; set; }
    public string? Udf3 { get; set; }
    public string? Udf4 { get; set; }
    public string? MatchCode { get; set; }
    public string? Din { get; set; }
    public int? Manufacturer { get; set; }
    public string? ManufacturerName { get; set; }
    public string? AdditionalIdentifier { get; set; }
    public string? RawMaterial { get; set; }
    public decimal? Density { get; set; }
    public string? MaterialGroup { get; set; }
    public decimal? MarginalCostSurchargePercent { get; set; }
    public decimal? FullCostSurchargePercent { get; set; }
    public string? CountryOfOrigin { get; set; }
    public bool IsEu { get; set; }
    public string? Breakdown { get; set; }
    public string? InventoryUnit { get; set; }
    public int? UnitGroup { get; set; }
    public string? UnitGroupCode { get; set; }
    public decimal? ProductionLotSize { get; set; }
    public decimal? ScrapRatePercent { get; set; }
    public decimal? NetWeight { get; set; }
    public decimal? GrossWeight { get; set; }
    public string? WeightUnit { get; set; }
    public int? OrderMultiple { get; set; }
    public string? DescriptionText { get; set; }
    public string? ForeignLanguageText { get; set; }
    public string? ProcessDescription { get; set; }
    public bool PricesLocked { get; set; }
    /// <summary>
    /// Both lists start as empty collections, so callers can iterate or add without a null check
    /// when a position is built without them.
    /// </summary>
    public List<PrecalculationScaleStepDto> ScaleSteps { get; set; } = [];
    public List<PrecalculationRoutingPositionOption> RoutingPositions { get; set; } = [];
}

/// <summary>
/// Pairs a stored value with a display label; both are required when the object is initialized.
/// </summary>
public class PrecalculationRoutingPositionOption
{
    public required string Value { get; set; }
    public required string Label { get; set; }
}

/// <summary>
/// Boolean flags with accompanying free-text reasons; the reasons are nullable and may be absent
/// even when a flag is false.
/// </summary>
public class PrecalculationEngineCapabilitiesDto
{
    public bool InsertObject { get; set; }
    public bool Recalculate { get; set; }
    public string? Reason { get; set; }
    public string? RecalculateReason { get; set; }
}

public class PrecalculationSchemaResultDto
{
    public bool Available { get; set; }
    public string? Reason { get; set; }
    public List<PrecalculationSchemaResultRowDto> Rows { get; set; } = [];
    /// <summary>
    /// Starts as an empty array rather than null, so a result marked unavailable can still be
    /// enumerated; individual prices may be null.
    /// </summary>
    public decimal?[] SalesPrices { get; set; } = Array.Empty<decimal?>();
    public bool SingleSalesPrice { get; set; }
}

public class PrecalculationSchemaResultRowDto
{
    public string? Description { get; set; }
    public int? LineId { get; set; }
    public int? LineType { get; set; }
    public int? Color { get; set; }
    public decimal? MarginalPercent { get; set; }
    public decimal? FullPercent { get; set; }
    public decimal? MarginalValue { get; set; }
    public decimal? FullValue { get; set; }
    public decimal? MarginalPerUnit { get; set; }
    public decimal? FullPerUnit { get; set; }
    public decimal? SurchargeMarginal { get; set; }
    public decimal? SurchargeFull { get; set; }
    public decimal? MaterialMarginal { get; set; }
    public decimal? MaterialFull { get; set; }
    public decimal? ProductionMarginal { get; set; }
    public decimal? ProductionFull { get; set; }
    public decimal? ManufacturingMarginal { get; set; }
    public decimal? ManufacturingFull { get; set; }
}

public class PrecalculationBlanketAgreementDto
{
    public int AgreementId { get; set; }
    public string? CardCode { get; set; }
    public string? CardName { get; set; }
    public decimal? UnitPrice { get; set; }
    public string? Currency { get; set; }
}

public class PrecalculationCompletenessDto
{
    public int LineId { get; set; }
    public string? ItemCode { get; set; }
    public string? Description { get; set; }
    public bool HasBom { get; set; }
    public bool HasRouting { get; set; }
    public bool BomInMaster { get; set; }
    public bool RoutingInMaster { get; set; }
}

public class PrecalculationCompleteDto
{
    public int LineId { get; set; }
    public bool AddBom { get; set; }
    public bool AddRouting { get; set; }
}

/// <summary>
/// Scale defaults to 1 when the caller omits it, so a price sent without a scale still carries a
/// valid scale number.
/// </summary>
public class PrecalculationSalesPriceDto
{
    public decimal Price { get; set; }
    public int Scale { get; set; } = 1;
}


public class PrecalculationFunctionDto
{
    public decimal? Scrap { get; set; }
    public string? Valuation { get; set; }
    public string? Valuation2 { get; set; }
    public string? SchemaId { get; set; }
    public string? Variant { get; set; }
}


/// <summary>
/// Source and target lines are both required; Move defaults to false when omitted.
/// </summary>
public class PrecalculationPasteDto
{
    public required int SourceLineId { get; set; }
    public required int TargetLineId { get; set; }
    public bool Move { get; set; }
}


/// <summary>
/// LineId and Type must be set; ItemCode and Version are optional and stay null when not supplied.
/// </summary>
public class PrecalculationInsertObjectDto
{
    public required int LineId { get; set; }
    public required int Type { get; set; }
    public string? ItemCode { get; set; }
    public string? Version { get; set; }
}

public class PrecalculationScaleStepDto
{
    public int Step { get; set; }
    public decimal? Quantity { get; set; }
    public decimal? Time { get; set; }
    public decimal? MaterialCost { get; set; }
    public decimal? ProductionCostMarginal { get; set; }
    public decimal? ProductionCostFull { get; set; }
    public decimal? ManufacturingCostMarginal { get; set; }
    public decimal? ManufacturingCostFull { get; set; }
    public decimal? CalcSalesPriceMarginal { get; set; }
    public decimal? CalcSalesPriceFull { get; set; }
    public decimal? SalesPrice { get; set; }
    public decimal? MarginValue { get; set; }
    public decimal? MarginPercent { get; set; }
    public decimal? MarginPerHour { get; set; }

    /// <summary>
    /// Builds exactly four steps, numbered 1 to 4, reading quantities[0..3] and salesPrices[0..3].
    /// Either array must hold at least four elements, otherwise indexing throws
    /// IndexOutOfRangeException. When line is null, only Step, Quantity and SalesPrice are filled
    /// and all cost fields stay null. The margins are then computed against a marginal price of
    /// zero, so MarginValue equals the sales price and MarginPercent is 0.
    /// </summary>
    internal static List<PrecalculationScaleStepDto> FromLine(PrecalculationStructureDB? line, decimal?[] quantities, decimal?[] salesPrices)
    {
        List<PrecalculationScaleStepDto> result = [];
        // Step numbers are 1-based, while the arrays are read at step - 1.
        for (int step = 1; step <= 4; step++)
        {
            var item = new PrecalculationScaleStepDto
            {
                Step = step,
                Quantity = quantities[step - 1],
                SalesPrice = salesPrices[step - 1]
            };

            if (line != null)
            {
                // Each nested conditional picks the per-step column, and the final branch covers
                // step 4. Step 1 does not follow the numbered pattern: its time comes from Tges1,
                // and its manufacturing costs on the next lines come from CostOfGoodsSoldMarginal
                // and CostOfGoodsSold.
                item.Time = step == 1 ? line.Tges1 : step == 2 ? line.ScaleTime2 : step == 3 ? line.ScaleTime3 : line.ScaleTime4;
                item.MaterialCost = step == 1 ? line.ScaleMaterialCost1 : step == 2 ? line.ScaleMaterialCost2 : step == 3 ? line.ScaleMaterialCost3 : line.ScaleMaterialCost4;
                item.ProductionCostMarginal = step == 1 ? line.ScaleProductionCostMarginal1 : step == 2 ? line.ScaleProductionCostMarginal2 : step == 3 ? line.ScaleProductionCostMarginal3 : line.ScaleProductionCostMarginal4;
                item.ProductionCostFull = step == 1 ? line.ScaleProductionCostFull1 : step == 2 ? line.ScaleProductionCostFull2 : step == 3 ? line.ScaleProductionCostFull3 : line.ScaleProductionCostFull4;
                item.ManufacturingCostMarginal = step == 1 ? line.CostOfGoodsSoldMarginal : step == 2 ? line.ScaleManufacturingCostMarginal2 : step == 3 ? line.ScaleManufacturingCostMarginal3 : line.ScaleManufacturingCostMarginal4;
                item.ManufacturingCostFull = step == 1 ? line.CostOfGoodsSold : step == 2 ? line.ScaleManufacturingCostFull2 : step == 3 ? line.ScaleManufacturingCostFull3 : line.ScaleManufacturingCostFull4;
                item.CalcSalesPriceMarginal = step == 1 ? line.ScaleCalcSalesPriceMarginal1 : step == 2 ? line.ScaleCalcSalesPriceMarginal2 : step == 3 ? line.ScaleCalcSalesPriceMarginal3 : line.ScaleCalcSalesPriceMarginal4;
                item.CalcSalesPriceFull = step == 1 ? line.ScaleCalcSalesPriceFull1 : step == 2 ? line.ScaleCalcSalesPriceFull2 : step == 3 ? line.ScaleCalcSalesPriceFull3 : line.ScaleCalcSalesPriceFull4;
            }

            // Null inputs are treated as zero, so a step with missing data still gets numeric
            // margin results instead of null.
            decimal marginal = item.CalcSalesPriceMarginal.GetValueOrDefault();
            decimal salesPrice = item.SalesPrice.GetValueOrDefault();
            decimal timeInMinutes = item.Time.GetValueOrDefault();
            // The margin is the sales price minus the calculated marginal sales price. For
            // example, a sales price of 120 against a marginal price of 100 gives 20.
            decimal marginValue = salesPrice - marginal;
            item.MarginValue = marginValue;
            // The percentage is relative to the marginal price, so 20 on 100 gives 20. A marginal
            // price of zero or below yields 0 instead of dividing by zero or producing a
            // misleading sign.
            item.MarginPercent = marginal > 0M ? marginValue / marginal * 100M : 0M;
            // Time is divided by 60 to turn minutes into hours. With a margin of 20 over 30
            // minutes, that is 20 / 0.5 = 40 per hour; a time of zero or below gives 0.
            item.MarginPerHour = timeInMinutes > 0M ? marginValue / (timeInMinutes / 60M) : 0M;
            result.Add(item);
        }

        return result;
    }
}

/// <summary>
/// Independent boolean switches that all default to false when not set.
/// </summary>
public class PrecalculationSchemaFlagsDto
{
    public bool LockChange { get; set; }
    public bool DisableSchemaView { get; set; }
    public bool NoBestOffers { get; set; }
    public bool CalculateSubassembly { get; set; }
    public bool SchemaBySubassembly { get; set; }
}

/// <summary>
/// Text starts as an empty string, so consumers never see null for a title that was never assigned.
/// </summary>
public class PrecalculationUserFormulaTitleDto
{
    public int Index { get; set; }
    public string Text { get; set; } = string.Empty;
}


public class PrecalculationStructureChangeDto
{
    public int Id { get; set; }

    /// <summary>
    /// This is a public field rather than a property, and JsonIgnore keeps the exception object out
    /// of System.Text.Json output. Only the code and reason strings below reach the serialized
    /// result.
    /// </summary>
    [JsonIgnore]
    public Others.Exceptions.BusinessRuleException? CalculationSkipped;
    public string? CalculationSkippedCode { get; set; }
    public string? CalculationSkippedReason { get; set; }
}
