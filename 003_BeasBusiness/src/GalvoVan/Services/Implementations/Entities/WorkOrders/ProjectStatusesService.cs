using GalvoVan.Data;
using GalvoVan.Mappings.Entities.WorkOrder;
using GalvoVan.Models.WorkOrder.ProjectStatus;
using GalvoVan.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.WorkOrders;

public class ProjectStatusesService : IProjectStatusesRepository
{
    private readonly BriletroDbContext briletroContext;

    public ProjectStatusesService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }

    public async Task<ProjectStatusDto?> GetByKeyAsync(string statusId)
    {
        var statusEntity = await briletroContext.ProjectStatuses
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.StatusId == statusId);

        // The mapping expression is compiled on every call, so each lookup pays the cost of
        // compiling it.
        return statusEntity is not null ? ProjectStatusMapper.FromDbToDto.Compile().Invoke(statusEntity) : null;
    }
}
