using GalvoVan.Models.BatchCalculation;

namespace GalvoVan.Services.Repositories.Entities;

public interface ICalculationPriceSchemasRepository
{
  /// <summary>
  /// Only a query is exposed; there are no writes.
  /// </summary>
  IQueryable<CalculationPriceSchemaDto> Get();
}
