/*
 * Exposes projects only as an untracked query projected into DTOs in the database, so callers
 * compose filters before loading. No lookup or write operations exist here.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Projects;

public class ProjectsService(BeasDbContext beasContext) : IProjectsRepository
{
    public IQueryable<global::BeasBusiness.Models.Project.ProjectDto> Get() => beasContext.Projects.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Project.ProjectMapper.FromDbToDto);
    private readonly BeasDbContext beasContext = beasContext;
}
