/*
 * Projects a work order calculation header row, paired with its work order position row, into a
 * post-calculation result DTO. The whole mapping lives in one expression tree field, so callers
 * can hand it to a LINQ query provider for translation or compile it into a delegate. The header
 * supplies keys, calculation settings, quantities, times and, for each cost category, planned and
 * actual amounts in marginal and full form. The position supplies only the item code, item name,
 * drawing number and unit of measure. Every nullable amount collapses to zero, and each category's
 * fixed amount is derived as full minus marginal.
 */
using BeasBusiness.Models.PostCalculation.PostCalculationResult;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationHeader;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.PostCalculation.PostCalculationResult
{
    /// <summary>
    /// Holds no state beyond one static readonly expression, so every caller shares the same
    /// mapping, and it runs only when a query or a compiled delegate uses it.
    /// </summary>
    internal static class PostCalculationResultMapper
    {
        /// <summary>
        /// Expression trees cannot contain null-propagating operators, so explicit position != null
        /// ternaries stand in for them. When position is null, ItemCode, ItemName, DrawingNumber
        /// and Uom come back null while header values still map. Valuation and the unit code are
        /// trimmed only when non-null. Each nullable quantity, time and amount becomes 0 through ??
        /// 0m. Fixed subtracts marginal from full after both defaults apply: full 150 and marginal
        /// 100 give 50, and full null with marginal 40 gives -40. Nothing clamps the result, so a
        /// marginal above full yields a negative fixed value.
        /// </summary>
        public static readonly Expression<Func<WorkOrderCalculationHeaderDB, WorkOrderPositionDB, PostCalculationResultDto>> FromDbToDto =
            (db, position) => new PostCalculationResultDto
            {
                DocEntry = db.DocEntry,
                LineNumber = db.LineNumber,
                CalcHeaderId = db.CalcHeaderId,
                CalcNrId = db.CalcNrId,
                ItemCode = position != null ? position.ItemCode : null,
                ItemName = position != null ? position.ItemName : null,
                DrawingNumber = position != null ? position.DrawingNumber : null,
                SchemaId = db.SchemaId,
                CalculationType = db.CalcTypeId,
                CostRate = db.CostRate,
                Info = db.Info,
                CalcDate = db.CalcDate,
                Valuation = db.Valuation != null ? db.Valuation.Trim() : null,
                CalculationMode = db.Overhead,
                ValuationFrom = db.ValuationFrom,
                ValuationTo = db.ValuationTo,
                StructureInfo = db.StructureInfo,
                PlannedQuantity = db.PlannedQuantity ?? 0m,
                ActualQuantity = db.ActualQuantity ?? 0m,
                Uom = position != null && position.UnitOfMeasureCode != null ? position.UnitOfMeasureCode.Trim() : null,
                PlannedTimeMinutes = db.PlannedTimeMinutes ?? 0m,
                ActualTimeMinutes = db.ActualTimeMinutes ?? 0m,
                MaterialCostsPlannedMarginal = db.MaterialCostsPlannedMarginal ?? 0m,
                MaterialCostsActualMarginal = db.MaterialCostsActualMarginal ?? 0m,
                ProductionCostsPlannedMarginal = db.ProductionCostsPlannedMarginal ?? 0m,
                ProductionCostsPlannedFull = db.ProductionCostsPlannedFull ?? 0m,
                ProductionCostsPlannedFixed = (db.ProductionCostsPlannedFull ?? 0m) - (db.ProductionCostsPlannedMarginal ?? 0m),
                ProductionCostsActualMarginal = db.ProductionCostsActualMarginal ?? 0m,
                ProductionCostsActualFull = db.ProductionCostsActualFull ?? 0m,
                ProductionCostsActualFixed = (db.ProductionCostsActualFull ?? 0m) - (db.ProductionCostsActualMarginal ?? 0m),
                MaterialPlannedMarginal = db.MaterialPlannedMarginal ?? 0m,
                MaterialPlannedFull = db.MaterialPlannedFull ?? 0m,
                MaterialPlannedFixed = (db.MaterialPlannedFull ?? 0m) - (db.MaterialPlannedMarginal ?? 0m),
                MaterialActualMarginal = db.MaterialActualMarginal ?? 0m,
                MaterialActualFull = db.MaterialActualFull ?? 0m,
                MaterialActualFixed = (db.MaterialActualFull ?? 0m) - (db.MaterialActualMarginal ?? 0m),
                MaterialSurchargePlannedMarginal = db.MaterialSurchargePlannedMarginal ?? 0m,
                MaterialSurchargePlannedFull = db.MaterialSurchargePlannedFull ?? 0m,
                MaterialSurchargePlannedFixed = (db.MaterialSurchargePlannedFull ?? 0m) - (db.MaterialSurchargePlannedMarginal ?? 0m),
                MaterialSurchargeActualMarginal = db.MaterialSurchargeActualMarginal ?? 0m,
                MaterialSurchargeActualFull = db.MaterialSurchargeActualFull ?? 0m,
                MaterialSurchargeActualFixed = (db.MaterialSurchargeActualFull ?? 0m) - (db.MaterialSurchargeActualMarginal ?? 0m),
                ExternalOperationPlannedMarginal = db.ExternalOperationPlannedMarginal ?? 0m,
                ExternalOperationPlannedFull = db.ExternalOperationPlannedFull ?? 0m,
                ExternalOperationPlannedFixed = (db.ExternalOperationPlannedFull ?? 0m) - (db.ExternalOperationPlannedMarginal ?? 0m),
                ExternalOperationActualMarginal = db.ExternalOperationActualMarginal ?? 0m,
                ExternalOperationActualFull = db.ExternalOperationActualFull ?? 0m,
                ExternalOperationActualFixed = (db.ExternalOperationActualFull ?? 0m) - (db.ExternalOperationActualMarginal ?? 0m),
                ProductionPlannedMarginal = db.ProductionPlannedMarginal ?? 0m,
                ProductionPlannedFull = db.ProductionPlannedFull ?? 0m,
                ProductionPlannedFixed = (db.ProductionPlannedFull ?? 0m) - (db.ProductionPlannedMarginal ?? 0m),
                ProductionActualMarginal = db.ProductionActualMarginal ?? 0m,
                ProductionActualFull = db.ProductionActualFull ?? 0m,
                ProductionActualFixed = (db.ProductionActualFull ?? 0m) - (db.ProductionActualMarginal ?? 0m),
                ProductionSurchargePlannedMarginal = db.ProductionSurchargePlannedMarginal ?? 0m,
                ProductionSurchargePlannedFull = db.ProductionSurchargePlannedFull ?? 0m,
                ProductionSurchargePlannedFixed = (db.ProductionSurchargePlannedFull ?? 0m) - (db.ProductionSurchargePlannedMarginal ?? 0m),
                ProductionSurchargeActualMarginal = db.ProductionSurchargeActualMarginal ?? 0m,
                ProductionSurchargeActualFull = db.ProductionSurchargeActualFull ?? 0m,
                ProductionSurchargeActualFixed = (db.ProductionSurchargeActualFull ?? 0m) - (db.ProductionSurchargeActualMarginal ?? 0m),
                ManufacturingPlannedMarginal = db.ManufacturingPlannedMarginal ?? 0m,
                ManufacturingPlannedFull = db.ManufacturingPlannedFull ?? 0m,
                ManufacturingPlannedFixed = (db.ManufacturingPlannedFull ?? 0m) - (db.ManufacturingPlannedMarginal ?? 0m),
                ManufacturingActualMarginal = db.ManufacturingActualMarginal ?? 0m,
                ManufacturingActualFull = db.ManufacturingActualFull ?? 0m,
                ManufacturingActualFixed = (db.ManufacturingActualFull ?? 0m) - (db.ManufacturingActualMarginal ?? 0m),
                CostOfSalesPlannedMarginal = db.CostOfSalesPlannedMarginal ?? 0m,
                CostOfSalesPlannedFull = db.CostOfSalesPlannedFull ?? 0m,
                CostOfSalesPlannedFixed = (db.CostOfSalesPlannedFull ?? 0m) - (db.CostOfSalesPlannedMarginal ?? 0m),
                CostOfSalesActualMarginal = db.CostOfSalesActualMarginal ?? 0m,
                CostOfSalesActualFull = db.CostOfSalesActualFull ?? 0m,
                CostOfSalesActualFixed = (db.CostOfSalesActualFull ?? 0m) - (db.CostOfSalesActualMarginal ?? 0m),
                NetPlannedMarginal = db.NetPlannedMarginal ?? 0m,
                NetPlannedFull = db.NetPlannedFull ?? 0m,
                NetPlannedFixed = (db.NetPlannedFull ?? 0m) - (db.NetPlannedMarginal ?? 0m),
                NetActualMarginal = db.NetActualMarginal ?? 0m,
                NetActualFull = db.NetActualFull ?? 0m,
                NetActualFixed = (db.NetActualFull ?? 0m) - (db.NetActualMarginal ?? 0m),
                GrossPlannedMarginal = db.GrossPlannedMarginal ?? 0m,
                GrossPlannedFull = db.GrossPlannedFull ?? 0m,
                GrossPlannedFixed = (db.GrossPlannedFull ?? 0m) - (db.GrossPlannedMarginal ?? 0m),
                GrossActualMarginal = db.GrossActualMarginal ?? 0m,
                GrossActualFull = db.GrossActualFull ?? 0m,
                GrossActualFixed = (db.GrossActualFull ?? 0m) - (db.GrossActualMarginal ?? 0m)
            };
    }
}
