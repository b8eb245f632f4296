/*
 * Projects calculation schema rows into DTOs, turning missing cost figures into zero and deriving
 * a fixed cost for actual and planned values.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderCalculationSchema
{
    internal static class WorkOrderCalculationSchemaMapper
    {
        /// <summary>
        /// Fixed cost is full cost minus marginal cost, with null read as 0: full 150 and marginal
        /// 100 give fix 50, and full 150 with marginal null gives fix 150.
        /// </summary>
        public static readonly Expression<Func<WorkOrderCalculationSchemaDB, WorkOrderCalculationSchemaDto>> FromDbToDto = db => new WorkOrderCalculationSchemaDto
        {
            DocEntry = db.DocEntry,
            LineNumber = db.LineNumber,
            CalcNrId = db.CalcNrId,
            CalcHeaderId = db.CalcHeaderId,
            SortOrder = db.SortOrder,
            Description = db.Description,

            // Actual
            ActualMargCosts = db.ActualMargCosts ?? 0,
            ActualFix = (db.ActualFullCosts ?? 0) - (db.ActualMargCosts ?? 0),
            ActualFullCosts = db.ActualFullCosts ?? 0,

            // Planned
            PlannedMargCosts = db.PlannedMargCosts ?? 0,
            PlannedFix = (db.PlannedFullCosts ?? 0) - (db.PlannedMargCosts ?? 0),
            PlannedFullCosts = db.PlannedFullCosts ?? 0,

            ColorValue = db.ColorValue

        };

    }
}
