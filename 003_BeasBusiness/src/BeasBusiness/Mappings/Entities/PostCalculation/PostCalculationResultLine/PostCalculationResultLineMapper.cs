/*
 * Projects work-order calculation schema rows into post-calculation result lines. The projection
 * is kept as an expression tree, so it can be used inside a LINQ Select.
 */
using BeasBusiness.Models.PostCalculation.PostCalculationResultLine;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.PostCalculation.PostCalculationResultLine;

internal static class PostCalculationResultLineMapper
{
    /// <summary>
    /// A null in any of the four cost columns becomes 0 rather than null.
    /// </summary>
    public static readonly Expression<Func<WorkOrderCalculationSchemaDB, PostCalculationResultLineDto>> FromDbToDto =
        db => new PostCalculationResultLineDto
        {
            DocEntry = db.DocEntry,
            LineNumber = db.LineNumber,
            CalcHeaderId = db.CalcHeaderId,
            CalcNrId = db.CalcNrId,
            SortOrder = db.SortOrder,
            Description = db.Description,
            Type = db.Type,
            PlannedMarginal = db.PlannedMargCosts ?? 0m,
            PlannedFull = db.PlannedFullCosts ?? 0m,
            ActualMarginal = db.ActualMargCosts ?? 0m,
            ActualFull = db.ActualFullCosts ?? 0m,
            ColorValue = db.ColorValue
        };
}
