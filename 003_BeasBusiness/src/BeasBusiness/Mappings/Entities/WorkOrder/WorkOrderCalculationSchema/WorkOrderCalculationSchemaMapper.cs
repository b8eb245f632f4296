/*
 * Projects work order calculation schema rows into DTOs, turning missing cost values into zero and
 * deriving fixed costs as full minus marginal, for both actual and planned figures.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;
using LinqKit;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderCalculationSchema
{
    internal static class WorkOrderCalculationSchemaMapper
    {
        /// <summary>
        /// Fix values are computed after null-to-zero substitution, so full 150 with marginal null
        /// gives fix 150, while full null with marginal 40 gives fix -40.
        /// </summary>
        public static readonly Expression<Func<WorkOrderCalculationSchemaDB, WorkOrderCalculationSchemaDto>> FromDbToDto = db => new WorkOrderCalculationSchemaDto
        {
            DocEntry = db.DocEntry,
            LineNumber = db.LineNumber,
            CalcNrId = db.CalcNrId,
            CalcHeaderId = db.CalcHeaderId,
            SortOrder = db.SortOrder,
            Description = db.Description,
            Type = db.Type,
            ActualMargCosts = db.ActualMargCosts ?? 0,
            ActualFix = (db.ActualFullCosts ?? 0) - (db.ActualMargCosts ?? 0),
            ActualFullCosts = db.ActualFullCosts ?? 0,
            PlannedMargCosts = db.PlannedMargCosts ?? 0,
            PlannedFix = (db.PlannedFullCosts ?? 0) - (db.PlannedMargCosts ?? 0),
            PlannedFullCosts = db.PlannedFullCosts ?? 0,
            ColorValue = db.ColorValue
        };
    }
}
