/*
 * Read-only project task access: a composable query plus a lookup by integer prjuid.
 */
using BeasBusiness.Models.Project;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IProjectTasksRepository
{
    IQueryable<ProjectTaskDto> Get();
    Task<ProjectTaskDto> GetByKeyAsync(int prjuid);
}
