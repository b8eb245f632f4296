/*
 * Exposes project tasks read-only. Callers get an untracked, database-projected query for
 * composing filters, and a lookup by prjuid that maps one row with the same mapping expression and
 * returns null when none matches.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Project;
using BeasBusiness.Models.Project;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Projects;

public class ProjectTasksService(BeasDbContext beasContext) : IProjectTasksRepository
{
    public IQueryable<global::BeasBusiness.Models.Project.ProjectTaskDto> Get() => beasContext.ProjectTasks.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Project.ProjectTaskMapper.FromDbToDto);
    private readonly BeasDbContext beasContext = beasContext;

    public async Task<ProjectTaskDto?> GetByKeyAsync(int prjuid)
    {
        // The read is untracked because the row is only mapped and never saved.
        ProjectTaskDB? db = await beasContext.ProjectTasks.AsNoTracking().FirstOrDefaultAsync(db => db.Prjuid == prjuid);
        return db is null ? null : ProjectTaskMapper.FromDbToDto.CompileCached().Invoke(db);
    }
}
