/*
 * Read-only queryable batch calculation headers; the repository has no write methods.
 */
using BeasBusiness.Models.BatchCalculation;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IBatchCalculationHeadersRepository
{
  IQueryable<BatchCalculationHeaderDto> Get();
}
