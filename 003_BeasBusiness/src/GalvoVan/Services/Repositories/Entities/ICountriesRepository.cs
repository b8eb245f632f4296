/*
 * Read-only queryable countries, with no lookup or write methods.
 */
using BeasBusiness.Models.Country;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ICountriesRepository
{
  IQueryable<CountryDto> Get();
}
