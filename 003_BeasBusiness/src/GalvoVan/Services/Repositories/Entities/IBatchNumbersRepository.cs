using GalvoVan.Models.BatchNumber;

namespace GalvoVan.Services.Repositories.Entities;

public interface IBatchNumbersRepository
{
  /// <summary>
  /// Only a query is exposed; this repository offers no writes.
  /// </summary>
  IQueryable<BatchNumberDto> Get();
}
