/*
 * Declares read-only access to project statuses: a composable query and a lookup by status id.
 */
using BeasBusiness.Models.WorkOrder.ProjectStatus;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IProjectStatusesRepository
{
    IQueryable<ProjectStatusDto> Get();
    Task<ProjectStatusDto> GetByKeyAsync(string statusId);
}
