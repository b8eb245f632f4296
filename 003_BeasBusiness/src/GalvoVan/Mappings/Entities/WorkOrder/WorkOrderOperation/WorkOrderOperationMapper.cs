/*
 * Projects work order operation rows into DTOs, copying ten same-named properties unchanged.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.WorkOrder.WorkOrderOperation;

namespace BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderOperation;

internal static class WorkOrderOperationMapper
{
    /// <summary>
    /// Because this is an expression tree, a query provider can translate it into a column
    /// selection; using it on in-memory objects needs Compile().
    /// </summary>
    public static readonly Expression<Func<WorkOrderOperationDB, WorkOrderOperationDto>> FromDbToDto = db => new WorkOrderOperationDto
    {
        DocEntry = db.DocEntry,
        LineNumber = db.LineNumber,
        PosId = db.PosId,
        Description = db.Description,
        Active = db.Active,
        Bde = db.Bde,
        StartDate = db.StartDate,
        ResourceId = db.ResourceId,
        PlannedSetupTime = db.PlannedSetupTime,
        PlannedRunTime = db.PlannedRunTime
    };
}
