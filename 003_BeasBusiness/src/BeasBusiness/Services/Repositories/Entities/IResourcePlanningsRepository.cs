/*
 * CRUD contract for resource planning rows, each identified by the pair of resource code and start
 * date.
 */
using BeasBusiness.Models.Resource.ResourcePlanning;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourcePlanningsRepository
{
    IQueryable<ResourcePlanningDto> Get();
    Task<ResourcePlanningDto?> GetByKeyAsync(string resource, DateTime dateFrom);
    Task<ResourcePlanningDto> CreateAsync(ResourcePlanningDto dto, string currentUser);
    /// <summary>
    /// Update takes the composite key as separate arguments, apart from the DTO that carries the
    /// new values.
    /// </summary>
    Task<ResourcePlanningDto> UpdateAsync(string resource, DateTime dateFrom, ResourcePlanningDto dto, string currentUser);
    Task DeleteAsync(string resource, DateTime dateFrom);
}
