using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace GalvoVan.Services.Implementations.Entities.Countries
{
    /// <summary>
    /// Holds only the injected context; this part of the class defines no queries yet.
    /// </summary>
    public class CountriesService : ICountriesRepository
    {
        private readonly BriletroDbContext briletroContext;

        public CountriesService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
