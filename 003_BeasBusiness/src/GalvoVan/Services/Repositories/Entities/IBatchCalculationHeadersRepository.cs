using GalvoVan.Models.BatchCalculation;

namespace GalvoVan.Services.Repositories.Entities;

public interface IBatchCalculationHeadersRepository
{
  /// <summary>
  /// Returns IQueryable, so filters added by the caller run inside the query.
  /// </summary>
  IQueryable<BatchCalculationHeaderDto> Get();
}
