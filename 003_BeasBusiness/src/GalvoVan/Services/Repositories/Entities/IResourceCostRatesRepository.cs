/*
 * Reads and saves the cost rate rows of one resource as a whole collection; saving returns the
 * resulting list of rows.
 */
using BeasBusiness.Models.Resource.ResourceCostRate;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourceCostRatesRepository
{
    Task<List<ResourceCostRateDto>> GetForResourceAsync(string resourceCode);
    Task<List<ResourceCostRateDto>> SaveForResourceAsync(string resourceCode, IReadOnlyCollection<ResourceCostRateDto> rows, string currentUser);
}
