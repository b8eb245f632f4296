/*
 * Exposes projects only as a composable query, with no keyed lookup or writes.
 */
using BeasBusiness.Models.Project;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IProjectsRepository
{
    IQueryable<ProjectDto> Get();
}
