using GalvoVan.Models.Batch;

namespace GalvoVan.Services.Repositories.Entities;

public interface IBatchStocksRepository
{
  /// <summary>
  /// Read-only query; callers compose their filters before enumerating.
  /// </summary>
  IQueryable<BatchStockDto> Get();
}
