/*
 * Exposes work order positions as a read-only query of list DTOs, projected by a mapper expression
 * so the mapping runs in the database. Callers can still add filters, ordering or paging before
 * the query executes.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPositionList;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionList;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public class WorkOrderPositionListService : IWorkOrderPositionListRepository
{
    private readonly BeasDbContext beasContext;

    public WorkOrderPositionListService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public IQueryable<WorkOrderPositionListDto> Get()
    {
        // AsNoTracking skips change tracking because results are only read, and AsExpandable lets
        // LinqKit expand any expression calls inside the mapper before translation.
        return beasContext.WorkOrdersPositions
            .AsNoTracking()
            .AsExpandable()
            .Select(WorkOrderPositionListMapper.FromDbToDto);
    }
}
