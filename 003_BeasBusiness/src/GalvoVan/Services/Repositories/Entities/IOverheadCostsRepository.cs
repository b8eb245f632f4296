/*
 * Declares access to overhead costs keyed by an integer buchNrId. Beyond create, read, update and
 * delete, it offers copying, reordering and an options lookup.
 */
using BeasBusiness.Models.OverheadCost;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IOverheadCostsRepository
{
    IQueryable<OverheadCostDto> Get();
    Task<OverheadCostDto?> GetByKeyAsync(int buchNrId);
    /// <summary>
    /// insertAfter is optional and defaults to null.
    /// </summary>
    Task<OverheadCostDto> CreateAsync(OverheadCostDto dto, string currentUser, int? insertAfter = null);
    Task<OverheadCostDto> UpdateAsync(int buchNrId, OverheadCostDto dto, string currentUser);
    Task DeleteAsync(int buchNrId);
    Task<OverheadCostDto> CopyAsync(int buchNrId, OverheadCostCopyDto dto, string currentUser);
    Task ReorderAsync(OverheadCostReorderDto dto, string currentUser);
    Task<OverheadCostOptionsDto> GetOptionsAsync();
}
