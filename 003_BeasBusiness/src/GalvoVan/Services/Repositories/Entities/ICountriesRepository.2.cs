using BeasBusiness.Models.Country;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for countries (<c>A_Staaten</c>).
/// </summary>
public interface ICountriesRepository
{
    /// <summary>
    /// Query only, with no write members.
    /// </summary>
    IQueryable<CountryDto> Get();
}
