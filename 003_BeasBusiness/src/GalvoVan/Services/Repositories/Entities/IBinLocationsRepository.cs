using GalvoVan.Models.BinLocation;

namespace GalvoVan.Services.Repositories.Entities;

public interface IBinLocationsRepository
{
  /// <summary>
  /// Only a query is exposed; bin locations are not written here.
  /// </summary>
  IQueryable<BinLocationDto> Get();
}
