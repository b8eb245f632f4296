/*
 * Reads project status rows without change tracking and maps them to DTOs, either as a query the
 * caller can still compose or as one lookup by status id. Both paths use
 * ProjectStatusMapper.FromDbToDto, so a DTO has the same shape however it was fetched.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder;
using BeasBusiness.Models.WorkOrder.ProjectStatus;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public class ProjectStatusesService : IProjectStatusesRepository
{
    /// <summary>
    /// The mapping runs inside the query, so callers can still add filters or ordering before it
    /// executes.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.WorkOrder.ProjectStatus.ProjectStatusDto> Get() => beasContext.ProjectStatuses.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.WorkOrder.ProjectStatusMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public ProjectStatusesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Read a project status by its natural key (BeasProjectStatus.stafCode) — never logs in the SAP layer,
    /// so it is safe and fast as a work-order-creation prefill source. Project statuses are
    /// free manual entities (the standard SAP project screen's Status, beas desktop's BEASProjectStatus),
    /// not system lists — no SYSTM join.
    /// </summary>
    public async Task<ProjectStatusDto?> GetByKeyAsync(string statusId)
    {
        // Exact match on StatusId; an unknown id gives null, not an exception.
        var db = await beasContext.ProjectStatuses.AsNoTracking()
            .FirstOrDefaultAsync(x => x.StatusId == statusId);
        // The same mapper expression is compiled through ExpressionCompileCache and applied in
        // memory to the one loaded row.
        return db == null ? null : ExpressionCompileCache.CompileCached(ProjectStatusMapper.FromDbToDto)(db);
    }
}
