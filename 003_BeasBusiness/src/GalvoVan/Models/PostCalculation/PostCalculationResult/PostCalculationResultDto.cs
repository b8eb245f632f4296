/*
 * Read model for one post-calculation result of an order position. DocEntry and LineNumber
 * identify the position, and CalcHeaderId and CalcNrId identify the calculation. It also carries
 * item identification, the valuation settings, planned and actual quantity and time, and cost
 * figures per category. Most categories come as six values: planned and actual, each split into
 * marginal, full and fixed.
 */
using System;

namespace BeasBusiness.Models.PostCalculation.PostCalculationResult
{
    public class PostCalculationResultDto
    {
        // PK
        public required int DocEntry { get; set; }
        /// <summary>
        /// DocEntry with LineNumber is the same position pair that
        /// PostCalculationSkippedPositionDto reports for positions a batch did not calculate.
        /// </summary>
        public required int LineNumber { get; set; }

        /// <summary>
        /// These ids use the same names and types as the CalcHeaderId and CalcNrId returned in
        /// PostCalculationBatchDto.
        /// </summary>
        public required int CalcHeaderId { get; set; }
        public required int CalcNrId { get; set; }

        public string? ItemCode { get; set; }
        public string? ItemName { get; set; }
        public string? DrawingNumber { get; set; }

        public string? SchemaId { get; set; }

        public string? CalculationType { get; set; }
        public string? CostRate { get; set; }

        // Auswertung
        public string? Info { get; set; }
        /// <summary>
        /// CalcDate is nullable here, while the batch result always carries its valuation date.
        /// </summary>
        public DateTime? CalcDate { get; set; }
        public string? Valuation { get; set; }
        public string? CalculationMode { get; set; }

        /// <summary>
        /// The valuation range is optional at both ends. Nothing here checks that ValuationFrom
        /// precedes ValuationTo.
        /// </summary>
        public DateTime? ValuationFrom { get; set; }
        public DateTime? ValuationTo { get; set; }

        public string? StructureInfo { get; set; }

        /// <summary>
        /// Quantities are non-nullable decimals, so an unset value reads as 0 and cannot be told
        /// apart from a real zero.
        /// </summary>
        public decimal PlannedQuantity { get; set; }
        public decimal ActualQuantity { get; set; }

        public string? Uom { get; set; }

        /// <summary>
        /// Times are decimal minutes, so fractions of a minute are kept.
        /// </summary>
        public decimal PlannedTimeMinutes { get; set; }
        public decimal ActualTimeMinutes { get; set; }

        /// <summary>
        /// Material costs carry only a marginal pair, unlike the groups below, which also have full
        /// and fixed values.
        /// </summary>
        public decimal MaterialCostsPlannedMarginal { get; set; }
        public decimal MaterialCostsActualMarginal { get; set; }

        /// <summary>
        /// Production costs list the planned values before the actual ones, in the order marginal,
        /// full, fixed.
        /// </summary>
        public decimal ProductionCostsPlannedMarginal { get; set; }
        public decimal ProductionCostsPlannedFull { get; set; }
        public decimal ProductionCostsPlannedFixed { get; set; }

        public decimal ProductionCostsActualMarginal { get; set; }
        public decimal ProductionCostsActualFull { get; set; }
        public decimal ProductionCostsActualFixed { get; set; }

        /// <summary>
        /// From here on, each group has six values: three planned and three actual, each in the
        /// order marginal, full, fixed.
        /// </summary>
        public decimal MaterialPlannedMarginal { get; set; }
        public decimal MaterialPlannedFull { get; set; }
        public decimal MaterialPlannedFixed { get; set; }
        public decimal MaterialActualMarginal { get; set; }
        public decimal MaterialActualFull { get; set; }
        public decimal MaterialActualFixed { get; set; }

        public decimal MaterialSurchargePlannedMarginal { get; set; }
        public decimal MaterialSurchargePlannedFull { get; set; }
        public decimal MaterialSurchargePlannedFixed { get; set; }
        public decimal MaterialSurchargeActualMarginal { get; set; }
        public decimal MaterialSurchargeActualFull { get; set; }
        public decimal MaterialSurchargeActualFixed { get; set; }

        public decimal ExternalOperationPlannedMarginal { get; set; }
        public decimal ExternalOperationPlannedFull { get; set; }
        public decimal ExternalOperationPlannedFixed { get; set; }
        public decimal ExternalOperationActualMarginal { get; set; }
        public decimal ExternalOperationActualFull { get; set; }
        public decimal ExternalOperationActualFixed { get; set; }

        public decimal ProductionPlannedMarginal { get; set; }
        public decimal ProductionPlannedFull { get; set; }
        public decimal ProductionPlannedFixed { get; set; }
        public decimal ProductionActualMarginal { get; set; }
        public decimal ProductionActualFull { get; set; }
        public decimal ProductionActualFixed { get; set; }

        /// <summary>
        /// Surcharge groups sit next to their base group: material surcharge after material, and
        /// production surcharge after production.
        /// </summary>
        public decimal ProductionSurchargePlannedMarginal { get; set; }
        public decimal ProductionSurchargePlannedFull { get; set; }
        public decimal ProductionSurchargePlannedFixed { get; set; }
        public decimal ProductionSurchargeActualMarginal { get; set; }
        public decimal ProductionSurchargeActualFull { get; set; }
        public decimal ProductionSurchargeActualFixed { get; set; }

        public decimal ManufacturingPlannedMarginal { get; set; }
        public decimal ManufacturingPlannedFull { get; set; }
        public decimal ManufacturingPlannedFixed { get; set; }
        public decimal ManufacturingActualMarginal { get; set; }
        public decimal ManufacturingActualFull { get; set; }
        public decimal ManufacturingActualFixed { get; set; }

        public decimal CostOfSalesPlannedMarginal { get; set; }
        public decimal CostOfSalesPlannedFull { get; set; }
        public decimal CostOfSalesPlannedFixed { get; set; }
        public decimal CostOfSalesActualMarginal { get; set; }
        public decimal CostOfSalesActualFull { get; set; }
        public decimal CostOfSalesActualFixed { get; set; }

        /// <summary>
        /// Net and gross totals use the same six-value layout. Like every cost figure here they
        /// default to 0 when not set.
        /// </summary>
        public decimal NetPlannedMarginal { get; set; }
        public decimal NetPlannedFull { get; set; }
        public decimal NetPlannedFixed { get; set; }
        public decimal NetActualMarginal { get; set; }
        public decimal NetActualFull { get; set; }
        public decimal NetActualFixed { get; set; }

        public decimal GrossPlannedMarginal { get; set; }
        public decimal GrossPlannedFull { get; set; }
        public decimal GrossPlannedFixed { get; set; }
        public decimal GrossActualMarginal { get; set; }
        public decimal GrossActualFull { get; set; }
        public decimal GrossActualFixed { get; set; }
    }
}
