/*
 * Code-keyed CRUD over resource types; create and update receive the acting user's name, delete
 * takes only the code.
 */
using BeasBusiness.Models.Resource.ResourceType;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourceTypesRepository
{
    IQueryable<ResourceTypeDto> Get();
    Task<ResourceTypeDto> GetByKeyAsync(string code);
    Task<ResourceTypeDto> CreateAsync(ResourceTypeDto dto, string currentUser);
    Task<ResourceTypeDto> UpdateAsync(string code, ResourceTypeDto dto, string currentUser);
    Task DeleteAsync(string code);
}
