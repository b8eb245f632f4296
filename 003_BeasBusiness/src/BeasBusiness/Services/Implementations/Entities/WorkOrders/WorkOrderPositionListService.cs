/*
 * Exposes work order positions as a read-only, untracked query that is projected into list DTOs,
 * so callers can add filters or paging before the database runs it.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPositionList;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionList;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public class WorkOrderPositionListService(BeasDbContext beasContext) : IWorkOrderPositionListRepository
{
    public IQueryable<WorkOrderPositionListDto> Get()
    {
        // AsExpandable lets LinqKit inline any nested expressions inside the mapper before Entity
        // Framework translates the projection to SQL.
        return beasContext.WorkOrdersPositions
            .AsNoTracking()
            .AsExpandable()
            .Select(WorkOrderPositionListMapper.FromDbToDto);
    }
}
