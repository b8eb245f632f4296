/*
 * Read-only queryable calculation price schemas, taken from the batch calculation models.
 */
using BeasBusiness.Models.BatchCalculation;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ICalculationPriceSchemasRepository
{
  IQueryable<CalculationPriceSchemaDto> Get();
}
