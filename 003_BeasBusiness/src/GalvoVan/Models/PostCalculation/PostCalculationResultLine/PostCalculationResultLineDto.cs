/*
 * One breakdown line of a post-calculation result, with the same position key and calculation ids
 * as the result row. It adds planned and actual amounts, marginal and full only.
 */
using System;

namespace BeasBusiness.Models.PostCalculation.PostCalculationResultLine
{
    public class PostCalculationResultLineDto
    {
        // PK
        public required int DocEntry { get; set; }
        public required int LineNumber { get; set; }

        public required int CalcHeaderId { get; set; }
        public required int CalcNrId { get; set; }

        /// <summary>
        /// SortOrder is nullable, so consumers must handle lines without an order.
        /// </summary>
        public int? SortOrder { get; set; }

        public string? Description { get; set; }
        public short? Type { get; set; }

        public decimal PlannedMarginal { get; set; }
        public decimal PlannedFull { get; set; }
        public decimal ActualMarginal { get; set; }
        public decimal ActualFull { get; set; }

        public int? ColorValue { get; set; }
    }
}
