/*
 * Declares a queryable read, a key lookup, and create, update and delete for production times
 * keyed by the integer buchNrId.
 */
using BeasBusiness.Models.ProductionTime;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IProductionTimesRepository
{
    IQueryable<ProductionTimeDto> Get();

    Task<ProductionTimeDto?> GetByKeyAsync(int buchNrId);

    Task<ProductionTimeDto> CreateAsync(ProductionTimeDto dto, string currentUser);

    Task<ProductionTimeDto?> UpdateAsync(int buchNrId, ProductionTimeDto dto, string currentUser);

    /// <summary>
    /// Delete takes no acting user.
    /// </summary>
    Task DeleteAsync(int buchNrId);
}
