using GalvoVan.Models.Country;

namespace GalvoVan.Services.Repositories.Entities;

public interface ICountriesRepository
{
  /// <summary>
  /// Read-only query over countries.
  /// </summary>
  IQueryable<CountryDto> Get();
}
