/*
 * Builds a reusable LINQ projection from resource allocation rows to DTOs, copying most fields as
 * they are and trimming the text fields. The operation sequence comes from a correlated lookup
 * into the routings query the caller passes in, so a query provider can fold both into one
 * translated query.
 */
using BeasBusiness.Models.ResourceGroup;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.ResourceGroup;

internal static class ResourceAllocationMapper
{
    /// <summary>
    /// A routing matches when its DocEntry, LineNumber and PosId equal the allocation's document,
    /// document position and position ids; Max picks one PositionText when several match.
    /// </summary>
    public static Expression<Func<ResourceAllocationDB, ResourceAllocationDto>> FromDbToDto(IQueryable<Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDB> routings)
    {
        // Expression trees cannot contain the ?. operator, so each trim is a null-checked
        // conditional: " AB " becomes "AB", and null stays null.
        return db => new ResourceAllocationDto
        {
            InternalNumber = db.InternalNumber,
            Type = db.Type != null ? db.Type.Trim() : null,
            Number = db.Number,
            ResourceType = db.ResourceType != null ? db.ResourceType.Trim() : null,
            Resource = db.Resource != null ? db.Resource.Trim() : null,
            ResourceNumber = db.ResourceNumber,
            DocumentId = db.DocumentId,
            DocumentPositionId = db.DocumentPositionId,
            PositionId = db.PositionId,
            OperationSequence = routings.Where(r =>
                    r.DocEntry == db.DocumentId &&
                    r.LineNumber == db.DocumentPositionId &&
                    r.PosId == db.PositionId)
                .Max(r => r.PositionText),
            StartDate = db.StartDate,
            EndDate = db.EndDate,
            CalendarWeek = db.CalendarWeek,
            TimeMinutes = db.TimeMinutes,
            DocEntry = db.DocEntry,
            LineNumber = db.LineNumber,
            ItemCode = db.ItemCode != null ? db.ItemCode.Trim() : null,
            Originator = db.Originator != null ? db.Originator.Trim() : null,
            OriginatorInfo = db.OriginatorInfo,
            OriginatorWorkGroup = db.OriginatorWorkGroup,
            OriginatorQuantity = db.OriginatorQuantity,
            OriginatorAssembly = db.OriginatorAssembly,
            OriginatorAssemblyQuantity = db.OriginatorAssemblyQuantity,
            Group = db.Group != null ? db.Group.Trim() : null,
            Share = db.Share,
            DocType = db.DocType
        };
    }
}
