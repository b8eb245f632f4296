/*
 * Holds two context-backed services. ProjectsService only stores its BeasDbContext.
 * ProjectTasksService looks up one project task by its integer Prjuid using a no-tracking query,
 * maps it to a DTO, and returns null when no task matches.
 */
using System.Linq;
using BeasBusiness.Data;
using BeasBusiness.Models.Project;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Mappings.Entities.Project;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Projects;

public class ProjectsService : IProjectsRepository
{
    private readonly BeasDbContext beasContext;

    public ProjectsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}

public class ProjectTasksService : IProjectTasksRepository
{
    private readonly BeasDbContext beasContext;

    public ProjectTasksService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<ProjectTaskDto?> GetByKeyAsync(int prjuid)
    {
        ProjectTaskDB? dbEntity = await beasContext.ProjectTasks
            .AsNoTracking()
            .FirstOrDefaultAsync(db => db.Prjuid == prjuid);

        if (dbEntity == null)
        {
            return null;
        }

        // The mapper expression is compiled and run in memory on the single loaded row.
        return ProjectTaskMapper.FromDbToDto.Compile().Invoke(dbEntity);
    }
}
