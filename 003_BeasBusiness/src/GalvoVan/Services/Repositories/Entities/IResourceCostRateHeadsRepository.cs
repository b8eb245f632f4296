/*
 * Code-keyed CRUD for resource cost rate headers, plus creating a new header from an existing one.
 */
using BeasBusiness.Models.Resource.ResourceCostRate;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourceCostRateHeadsRepository
{
    IQueryable<ResourceCostRateHeadDto> Get();
    Task<ResourceCostRateHeadDto> GetByKeyAsync(string costRate);
    Task<ResourceCostRateHeadDto> CreateAsync(ResourceCostRateHeadDto dto, string currentUser);
    Task<ResourceCostRateHeadDto> UpdateAsync(string costRate, ResourceCostRateHeadDto dto, string currentUser);
    /// <summary>
    /// Builds a new header from the one named by sourceCostRate together with the supplied dto, and
    /// returns the resulting header.
    /// </summary>
    Task<ResourceCostRateHeadDto> DuplicateAsync(string sourceCostRate, ResourceCostRateHeadDto dto, string currentUser);
    Task DeleteAsync(string costRate);
}
