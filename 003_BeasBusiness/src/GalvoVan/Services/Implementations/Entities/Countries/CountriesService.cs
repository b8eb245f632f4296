/*
 * Serves countries as an untracked query built on the injected BeasDbContext and projected to DTOs
 * by CountryMapper. Callers compose filters and run it themselves; nothing here writes.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.Countries
{
    public class CountriesService : ICountriesRepository
    {
        public IQueryable<global::BeasBusiness.Models.Country.CountryDto> Get() => beasContext.Countries.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Country.CountryMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public CountriesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
