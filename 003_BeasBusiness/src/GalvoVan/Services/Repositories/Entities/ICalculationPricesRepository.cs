/*
 * Read-only queryable calculation prices, taken from the batch calculation models.
 */
using BeasBusiness.Models.BatchCalculation;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ICalculationPricesRepository
{
  IQueryable<CalculationPriceDto> Get();
}
