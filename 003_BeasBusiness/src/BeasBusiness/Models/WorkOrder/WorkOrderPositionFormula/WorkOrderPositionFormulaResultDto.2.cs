/*
 * Describes the outcome of a formula recalculation run for one root position scope: the values
 * that changed, the variables left unresolved and the targets that were skipped. Each change and
 * skip names the line and position id it concerns, so a client can map every entry back to a
 * component or operation. The three lists start as empty arrays, so a run with nothing to report
 * still offers lists that can be iterated without null checks, unless a caller assigns null.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula
{
    public class WorkOrderPositionFormulaResultDto
    {
        /// <summary>Root target scope the run recalculated.</summary>
        public required int DocEntry { get; set; }
        /// <summary>
        /// Together with DocEntry this identifies the root scope, not every line the run touched;
        /// affected lines appear in the entries below.
        /// </summary>
        public required int LineNumber { get; set; }

        /// <summary>
        /// Status of the run.
        /// </summary>
        public required string Status { get; set; }

        public IReadOnlyList<WorkOrderPositionFormulaChangeDto> Changes { get; set; } = Array.Empty<WorkOrderPositionFormulaChangeDto>();

        public IReadOnlyList<WorkOrderPositionFormulaVariableDto> UnresolvedVariables { get; set; } = Array.Empty<WorkOrderPositionFormulaVariableDto>();

        public IReadOnlyList<WorkOrderPositionFormulaSkippedDto> Skipped { get; set; } = Array.Empty<WorkOrderPositionFormulaSkippedDto>();
    }

    public class WorkOrderPositionFormulaSkippedDto
    {
        /// <summary>
        /// Carries the same identifying fields as a change entry, plus Reason, so a skipped target
        /// can be shown next to the changed ones.
        /// </summary>
        public required int LineNumber { get; set; }
        public required int PositionId { get; set; }

        /// <summary>Formula target.</summary>
        public required string Target { get; set; }

        /// <summary>Formula target field.</summary>
        public required string Field { get; set; }
        public required string Origin { get; set; }
        public required string Reason { get; set; }
    }

    public class WorkOrderPositionFormulaVariableDto
    {
        public required string VariableId { get; set; }
        public string? Description { get; set; }
        public string? Unit { get; set; }
        public string? ColumnType { get; set; }
        /// <summary>
        /// Defaults to 0 when unset, meaning no decimal places.
        /// </summary>
        public int Decimals { get; set; }
        public string? Choices { get; set; }
        /// <summary>
        /// ScopeLineNumber is required, while PositionId defaults to 0, so a variable always names
        /// its position scope but may not name an operation.
        /// </summary>
        public required int ScopeLineNumber { get; set; }
        public string? Formula { get; set; }
        public int PositionId { get; set; }
    }
}
