/*
 * Batch calculations keyed by an int id: a queryable list, a single lookup, create and update
 * taking the current user, and delete by id.
 */
using BeasBusiness.Models.BatchCalculation;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IBatchCalculationsRepository
{
  IQueryable<BatchCalculationDto> Get();
  Task<BatchCalculationDto?> GetByKeyAsync(int id);

  Task<BatchCalculationDto> CreateAsync(BatchCalculationDto dto, string currentUser);
  Task<BatchCalculationDto?> UpdateAsync(int id, BatchCalculationDto dto, string currentUser);
  Task DeleteAsync(int id);
}
