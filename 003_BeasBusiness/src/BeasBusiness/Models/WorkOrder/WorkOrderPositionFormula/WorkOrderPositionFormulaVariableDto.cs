/*
 * Describes one formula variable: id, description, unit, column type, decimal places, choices,
 * scope line, formula, and target position and line. Only VariableId and ScopeLineNumber are
 * required; the result DTO reports unresolved variables in this shape.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula
{
    public class WorkOrderPositionFormulaVariableDto
    {
        public required string VariableId { get; set; }
        public string? Description { get; set; }
        public string? Unit { get; set; }
        public string? ColumnType { get; set; }
        public int Decimals { get; set; }
        public string? Choices { get; set; }
        public required int ScopeLineNumber { get; set; }
        public string? Formula { get; set; }
        public int PositionId { get; set; }
        public int LineNumber { get; set; }
        public string? Target { get; set; }
    }
}
