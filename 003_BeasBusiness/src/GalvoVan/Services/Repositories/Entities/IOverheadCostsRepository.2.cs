/*
 * Declares reads and writes for overhead cost records keyed by the integer buchNrId.
 */
using BeasBusiness.Models.OverheadCost;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IOverheadCostsRepository
{
    IQueryable<OverheadCostDto> Get();

    Task<OverheadCostDto?> GetByKeyAsync(int buchNrId);

    Task<OverheadCostDto> CreateAsync(OverheadCostDto dto, string currentUser);

    Task<OverheadCostDto?> UpdateAsync(int buchNrId, OverheadCostDto dto, string currentUser);

    /// <summary>
    /// Delete takes only the key, without the acting user.
    /// </summary>
    Task DeleteAsync(int buchNrId);
}
