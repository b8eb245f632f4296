/*
 * Looks up one project status by its key in the database context, reading it without change
 * tracking, and returns it mapped to a DTO, or null when no row matches.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder;
using BeasBusiness.Models.WorkOrder.ProjectStatus;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public class ProjectStatusesService : IProjectStatusesRepository
{
    private readonly BeasDbContext beasContext;

    public ProjectStatusesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<ProjectStatusDto?> GetByKeyAsync(string statusId)
    {
        var statusEntity = await beasContext.ProjectStatuses
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.StatusId == statusId);

        // The mapper's expression is compiled on each call and then applied to the single entity
        // that was loaded.
        return statusEntity is not null ? ProjectStatusMapper.FromDbToDto.Compile().Invoke(statusEntity) : null;
    }
}
