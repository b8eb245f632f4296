namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula
{
    /// <summary>
    /// The recomputation outcome for a position's formula on BOM material or plan.
    /// </summary>
    public class WorkOrderPositionFormulaResultDto
    {
        /// <summary>
        /// The work-order document entry; matches the recomputation path.
        /// </summary>
        public required int DocEntry { get; set; }

        /// <summary>
        /// The changed line; matches the recomputation path.
        /// </summary>
        public required int LineNumber { get; set; }

        /// <summary>
        /// Applied, Skipped, Positional, or NoFormula.
        /// </summary>
        public required string Status { get; set; }

        /// <summary>
        /// The applied writes; empty unless Status is Applied or Positional.
        /// </summary>
        public IReadOnlyList<WorkOrderPositionFormulaChangeDto> Changes { get; set; } = Array.Empty<WorkOrderPositionFormulaChangeDto>();

        /// <summary>
        /// Admin variables the engine reported unresolved; a list and a companion skip, not extra statuses. Never an error.
        /// </summary>
        public IReadOnlyList<WorkOrderPositionFormulaVariableDto> UnresolvedVariables { get; set; } = Array.Empty<WorkOrderPositionFormulaVariableDto>();

        /// <summary>
        /// The declines, in ship order, each with a ReasonCode key and ReasonParameters for the consumer's localization.
        /// </summary>
        public IReadOnlyList<WorkOrderPositionFormulaSkippedDto> Skipped { get; set; } = Array.Empty<WorkOrderPositionFormulaSkippedDto>();
    }
}
