/*
 * Maps a work order position parameter database row to its DTO, held as an expression tree so a
 * LINQ provider can translate it into a query projection instead of running it as a compiled
 * delegate.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPositionParameter;

internal static class WorkOrderPositionParameterMapper
{
    /// <summary>
    /// Copies every field unchanged except Parameter, which has its surrounding whitespace trimmed.
    /// </summary>
    public static readonly Expression<Func<WorkOrderPositionParameterDB, WorkOrderPositionParameterDto>> FromDbToDto =
        db => new WorkOrderPositionParameterDto
        {
            DocEntry = db.DocEntry,
            LineNumber = db.LineNumber,
            Parameter = db.Parameter.Trim(),
            Contents = db.Contents,
            SortId = db.SortId,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
}
