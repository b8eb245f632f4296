namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula
{
    /// <summary>
    /// One target field whose value a formula recalculation touched, with its value before and
    /// after.
    /// </summary>
    public class WorkOrderPositionFormulaChangeDto
    {
        /// <summary>Position the change belongs to (BELPOS_ID).</summary>
        public required int LineNumber { get; set; }

        /// <summary>Component/operation position id.</summary>
        public required int PositionId { get; set; }

        /// <summary>Formula target.</summary>
        public required string Target { get; set; }

        /// <summary>Formula target field.</summary>
        public required string Field { get; set; }

        /// <summary>Value before the recalculation.</summary>
        public string? PreviousValue { get; set; }

        /// <summary>Value after the recalculation.</summary>
        public string? NewValue { get; set; }

        /// <summary>
        /// Where the target got or kept its value.
        /// </summary>
        public required string Origin { get; set; }
    }
}
