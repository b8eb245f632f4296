/*
 * Turns a product costing analysis request into the parameter object that the post-calculation
 * engine takes, and turns the engine's result back into response DTOs. A caller runs ToParameters
 * first and hands the parameters to the engine. It then passes the result and the same parameters
 * to FromResult, which echoes the request's identifying fields and converts each result line and
 * each position run. Line labels are derived from numeric kind codes, refined by the line's level
 * or bitmap name.
 */
using System;
using System.Linq;
using BeasBusiness.Models.ProductCostingAnalysis;
using BeasBusiness.Others.PostCalculation.Engine;

namespace BeasBusiness.Mappings.Entities.ProductCostingAnalysis
{
    internal static class ProductCostingAnalysisMapper
    {
        /// <summary>
        /// Lookback used when the request gives no start date: 3650 days before today, about ten
        /// years.
        /// </summary>
        public const int DefaultPeriodDays = 3650;

        public static GalsalorParameters ToParameters(ProductCostingAnalysisRequestDto request, bool save, string info)
        {
            // A blank or missing SchemaId becomes "own" and any other value is trimmed. A blank
            // CostRate becomes null. MaterialAtPlannedCost true becomes "J" and false becomes
            // null, not "N". A missing From becomes today minus DefaultPeriodDays and a missing To
            // becomes today. Both ends go through .Date, so any time of day is dropped and only
            // the calendar day reaches the engine.
            return new GalsalorParameters
            {
                DocEntry = request.DocEntry,
                LineNumber = request.LineNumber,
                Type = request.Type,
                Valuation = request.Valuation.Trim(),
                SchemaId = string.IsNullOrWhiteSpace(request.SchemaId)
                    ? "own"
                    : request.SchemaId.Trim(),
                From = (request.From ?? DateTime.Today.AddDays(-DefaultPeriodDays)).Date,
                To = (request.To ?? DateTime.Today).Date,
                ProjectionQuantity = request.ProjectionQuantity,
                IncludeOrders = request.IncludeOrders,
                MaterialAtPlannedCost = request.MaterialAtPlannedCost ? "J" : null,
                CostRate = string.IsNullOrWhiteSpace(request.CostRate) ? null : request.CostRate.Trim(),
                Save = save,
                Info = info
            };
        }

        public static ProductCostingAnalysisDto FromResult(GalsalorResult result, GalsalorParameters parameters)
        {
            // Identifying fields are echoed from the parameters, while From and To are taken from
            // the engine result. Lines of kind SchemaLine are dropped before conversion, so schema
            // data reaches the caller only through each position's SchemaLines. Every run becomes
            // one position.
            return new ProductCostingAnalysisDto
            {
                DocEntry = parameters.DocEntry,
                LineNumber = parameters.LineNumber,
                Type = parameters.Type,
                Valuation = parameters.Valuation,
                From = result.From,
                To = result.To,
                Lines = result.Lines.Where(l => l.Kind != GalsalorLineKind.SchemaLine).Select(FromLine).ToList(),
                Positions = result.Runs.Select(FromRun).ToList()
            };
        }

        private static ProductCostingAnalysisLineDto FromLine(GalsalorLine line)
        {
            // Resource and personnel ids are trimmed through ?., so a null id stays null. Use
            // carries the line's Yield only for operation lines and is null for every other kind,
            // even when Yield is set.
            return new ProductCostingAnalysisLineDto
            {
                Kind = KindOf(line),
                Level = line.Level,
                LineNumber = line.LineNumber,
                PositionId = line.PositionId,
                ItemCode = line.ItemCode,
                Description = line.Description,
                BookedFrom = line.BookedFrom,
                BookedTo = line.BookedTo,
                PositionText = line.PositionText,
                ResourceId = line.ResourceId?.Trim(),
                OperationId = line.OperationId,
                PersonnelId = line.PersonnelId?.Trim(),
                PersonnelName = line.PersonnelName,
                External = line.External,
                Unit = line.Unit,
                Quantity = line.Quantity,
                QuantityComplete = line.QuantityComplete,
                PlannedQuantity = line.PlannedQuantity,
                CostMarginal = line.CostMarginal,
                CostFull = line.CostFull,
                MaterialMarginal = line.MaterialMarginal,
                MaterialFull = line.MaterialFull,
                LabourMarginal = line.LabourMarginal,
                LabourFull = line.LabourFull,
                ProductionMarginal = line.ProductionMarginal,
                ProductionFull = line.ProductionFull,
                Minutes = line.Minutes,
                Use = line.Kind == GalsalorLineKind.Operation ? line.Yield : null,
                PlannedCostMarginal = line.PlannedCostMarginal,
                PlannedCostFull = line.PlannedCostFull,
                PlannedMaterialMarginal = line.PlannedMaterialMarginal,
                PlannedMaterialFull = line.PlannedMaterialFull,
                PlannedLabourMarginal = line.PlannedLabourMarginal,
                PlannedLabourFull = line.PlannedLabourFull,
                PlannedProductionMarginal = line.PlannedProductionMarginal,
                PlannedProductionFull = line.PlannedProductionFull,
                PlannedMinutes = line.PlannedMinutes,
                HasChildren = line.HasChildren
            };
        }

        /// <summary>
        /// Labels a line from its numeric kind code, refined by level or bitmap name. Code 50 gives
        /// "Position" at level 2 and "Material" at any other level. Codes 52, 100 and 101 each pick
        /// between two labels by comparing the bitmap name. For example, kind 101 with bitmap
        /// "item_receipt" gives "Receipt", while any other bitmap, null included, gives "Issue".
        /// Any code not listed also falls back to "Issue".
        /// </summary>
        private static string KindOf(GalsalorLine line)
        {
            switch (line.Kind)
            {
                case 50:
                    return line.Level == 2 ? "Position" : "Material";
                case 52:
                    return line.Bitmap == "operation_parallel" ? "ParallelResource" : "Operation";
                case 58:
                    return "Tool";
                case 100:
                    return line.Bitmap == "timereceipt_gray" ? "TimeReceipt" : "Purchase";
                case 101:
                    return line.Bitmap == "item_receipt" ? "Receipt" : "Issue";
                default:
                    return "Issue";
            }
        }

        /// <summary>
        /// Flattens the run's Totals into top-level position fields and copies each schema entry
        /// one for one, in the order Schema enumerates. The entry's MarginalValue and FullValue are
        /// exposed as MarginalLotValue and FullLotValue.
        /// </summary>
        private static ProductCostingAnalysisPositionDto FromRun(GalsalorPositionRun run)
        {
            return new ProductCostingAnalysisPositionDto
            {
                LineNumber = run.LineNumber,
                SchemaId = run.SchemaId,
                PlannedQuantity = run.PlannedQuantity,
                ActualQuantity = run.ActualQuantity,
                MaterialMarginal = run.Totals.MaterialMarginal,
                MaterialFull = run.Totals.MaterialFull,
                LabourMarginal = run.Totals.LabourMarginal,
                LabourFull = run.Totals.LabourFull,
                ProductionMarginal = run.Totals.ProductionMarginal,
                ProductionFull = run.Totals.ProductionFull,
                ExternalMarginal = run.Totals.ExternalMarginal,
                ExternalFull = run.Totals.ExternalFull,
                Minutes = run.Totals.Minutes,
                PlannedMaterialMarginal = run.Totals.PlannedMaterialMarginal,
                PlannedMaterialFull = run.Totals.PlannedMaterialFull,
                PlannedLabourMarginal = run.Totals.PlannedLabourMarginal,
                PlannedLabourFull = run.Totals.PlannedLabourFull,
                PlannedProductionMarginal = run.Totals.PlannedProductionMarginal,
                PlannedProductionFull = run.Totals.PlannedProductionFull,
                PlannedExternalMarginal = run.Totals.PlannedExternalMarginal,
                PlannedExternalFull = run.Totals.PlannedExternalFull,
                PlannedMinutes = run.Totals.PlannedMinutes,
                JournalTotal = run.JournalTotal,
                SchemaLines = run.Schema.Select(s => new ProductCostingAnalysisSchemaLineDto
                {
                    Sort = s.Sort,
                    Description = s.Description,
                    Kind = s.Kind,
                    Reference = s.Reference,
                    SumRange = s.SumRange,
                    Color = s.Color,
                    PlannedMarginal = s.PlannedMarginal,
                    PlannedFull = s.PlannedFull,
                    ActualMarginal = s.ActualMarginal,
                    ActualFull = s.ActualFull,
                    PlannedMinutes = s.PlannedMinutes,
                    ActualMinutes = s.ActualMinutes,
                    JournalSum = s.JournalSum,
                    MarginalPercent = s.MarginalPercent,
                    FullPercent = s.FullPercent,
                    MarginalLotValue = s.MarginalValue,
                    FullLotValue = s.FullValue
                }).ToList()
            };
        }
    }
}
