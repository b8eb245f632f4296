using BeasBusiness.Models.Resource.ResourceCostRate;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Cost rate heads are keyed by the cost rate code; their rate rows are copied by the duplicate
/// operation.
/// </summary>
public interface IResourceCostRateHeadsRepository
{
    IQueryable<ResourceCostRateHeadDto> Get();
    Task<ResourceCostRateHeadDto?> GetByKeyAsync(string costRate);
    Task<ResourceCostRateHeadDto> CreateAsync(ResourceCostRateHeadDto dto, string currentUser);
    /// <summary>
    /// The key argument addresses the row; the DTO supplies the new values.
    /// </summary>
    Task<ResourceCostRateHeadDto> UpdateAsync(string costRate, ResourceCostRateHeadDto dto, string currentUser);

    /// <summary>Copies the head and all rate rows of <paramref name="sourceCostRate"/>
    /// under the new key of <paramref name="dto"/>.</summary>
    Task<ResourceCostRateHeadDto> DuplicateAsync(string sourceCostRate, ResourceCostRateHeadDto dto, string currentUser);
    /// <summary>
    /// Deletion takes only the key and no acting user.
    /// </summary>
    Task DeleteAsync(string costRate);
}
