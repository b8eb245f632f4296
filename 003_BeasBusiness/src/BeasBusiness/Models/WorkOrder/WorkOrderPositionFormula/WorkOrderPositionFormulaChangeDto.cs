namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula
{
    /// <summary>
    /// One implicit formula recomputation write for the response and audit trail.
    /// </summary>
    public class WorkOrderPositionFormulaChangeDto
    {
        /// <summary>
        /// The consequence-changed line; 0 is positional, documented for future header use.
        /// </summary>
        public required int LineNumber { get; set; }

        /// <summary>
        /// The position SortId; 0 for the positional scope.
        /// </summary>
        public required int PositionId { get; set; }

        /// <summary>
        /// The written functional cell: Quantity, Material.Quantity, or Position.QuantityPlanned.
        /// </summary>
        public required string Target { get; set; }

        /// <summary>
        /// The written field: Quantity (Material.Quantity, positional Position.Quantity) or QuantityPlanned.
        /// </summary>
        public required string Field { get; set; }

        /// <summary>
        /// The value before write, or null when the row did not exist or the field was empty.
        /// </summary>
        public string? PreviousValue { get; set; }

        /// <summary>
        /// The complete decimal halfway-away-from-zero result at configured precision.
        /// </summary>
        public string? NewValue { get; set; }

        /// <summary>
        /// The audit ChangeReason - the variable identity; "positional" for Position.Quantity.
        /// </summary>
        public required string Origin { get; set; }
    }
}
