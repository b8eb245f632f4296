using GalvoVan.Models.CostCarrier;

namespace GalvoVan.Services.Repositories.Entities;

public interface ICostCarriersRepository
{
  /// <summary>
  /// Read-only query; callers compose filters before enumerating.
  /// </summary>
  IQueryable<CostCarrierDto> Get();
}
