using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.Countries
{
    /// <summary>
    /// Holds only the injected context; this part of the class defines no queries yet.
    /// </summary>
    public class CountriesService : ICountriesRepository
    {
        private readonly BeasDbContext beasContext;

        public CountriesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
