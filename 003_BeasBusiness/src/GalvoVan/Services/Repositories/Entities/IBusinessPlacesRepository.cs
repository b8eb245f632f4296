using GalvoVan.Models.BusinessPlace;

namespace GalvoVan.Services.Repositories.Entities;

public interface IBusinessPlacesRepository
{
  /// <summary>
  /// Read-only query; callers compose filters before enumerating.
  /// </summary>
  IQueryable<BusinessPlaceDto> Get();
}
