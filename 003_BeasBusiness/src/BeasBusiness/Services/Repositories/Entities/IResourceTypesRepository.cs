/*
 * CRUD contract for resource types keyed by code; create and update receive the acting user and
 * return the resulting DTO.
 */
using BeasBusiness.Models.Resource.ResourceType;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourceTypesRepository
{
    IQueryable<ResourceTypeDto> Get();
    Task<ResourceTypeDto?> GetByKeyAsync(string code);
    Task<ResourceTypeDto> CreateAsync(ResourceTypeDto dto, string currentUser);
    Task<ResourceTypeDto> UpdateAsync(string code, ResourceTypeDto dto, string currentUser);
    Task DeleteAsync(string code);
}
