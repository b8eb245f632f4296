/*
 * CRUD over resource planning entries keyed by resource plus start date, so a resource can have
 * several entries told apart by dateFrom.
 */
using BeasBusiness.Models.Resource.ResourcePlanning;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourcePlanningsRepository
{
    IQueryable<ResourcePlanningDto> Get();
    Task<ResourcePlanningDto> GetByKeyAsync(string resource, DateTime dateFrom);
    Task<ResourcePlanningDto> CreateAsync(ResourcePlanningDto dto, string currentUser);
    Task<ResourcePlanningDto> UpdateAsync(string resource, DateTime dateFrom, ResourcePlanningDto dto, string currentUser);
    Task DeleteAsync(string resource, DateTime dateFrom);
}
