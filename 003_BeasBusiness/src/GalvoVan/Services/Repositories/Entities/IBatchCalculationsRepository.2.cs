/*
 * Declares create, read, update and delete operations for batch-calculation lines keyed by an
 * integer id, with BatchCalculationDto used in both directions.
 */
using BeasBusiness.Models.BatchCalculation;
namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for batch-calculation lines (<c>E_Kalk</c>).
/// </summary>
public interface IBatchCalculationsRepository
{
    IQueryable<BatchCalculationDto> Get();
    Task<BatchCalculationDto?> GetByKeyAsync(int id);
    Task<BatchCalculationDto> CreateAsync(BatchCalculationDto dto, string currentUser);
    /// <summary>
    /// The id argument picks the row to change; the DTO carries the new values.
    /// </summary>
    Task<BatchCalculationDto> UpdateAsync(int id, BatchCalculationDto dto, string currentUser);
    Task DeleteAsync(int id);
}
