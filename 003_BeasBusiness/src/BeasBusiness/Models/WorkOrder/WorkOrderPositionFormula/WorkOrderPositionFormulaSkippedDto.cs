namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula
{
    /// <summary>
    /// One skipped child's decline within a refreshed position.
    /// </summary>
    public class WorkOrderPositionFormulaSkippedDto
    {
        /// <summary>
        /// The child's PoU50.DocEntry.
        /// </summary>
        public required int LineNumber { get; set; }

        /// <summary>
        /// The child's PoU50.SortID - its position.
        /// </summary>
        public required int PositionId { get; set; }

        /// <summary>
        /// The intended target: Quantity, Material.Quantity, or Position.QuantityPlanned.
        /// </summary>
        public required string Target { get; set; }

        /// <summary>
        /// The field the result would have been written to: Quantity, Material.Quantity, or QuantityPlanned.
        /// </summary>
        public required string Field { get; set; }

        /// <summary>
        /// The matched-variable identity - the variable id, or "positional" for Position.QuantityPlanned.
        /// </summary>
        public required string Origin { get; set; }

        /// <summary>
        /// The localization-ready reason key.
        /// </summary>
        public required string Reason { get; set; }

        /// <summary>
        /// The stable consumer localization key; null for generic integration failures.
        /// </summary>
        public string? ReasonCode { get; set; }

        /// <summary>
        /// Structured values required by the ReasonCode; empty for other reasons.
        /// </summary>
        public Dictionary<string, string> ReasonParameters { get; set; } = new();
    }
}
