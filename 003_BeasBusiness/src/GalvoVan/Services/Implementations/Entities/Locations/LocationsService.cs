using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;

namespace GalvoVan.Services.Implementations.Entities.Locations
{
    /// <summary>
    /// Holds the context only; it declares no operations of its own.
    /// </summary>
    public class LocationsService : ILocationsRepository
    {
        private readonly BriletroDbContext briletroContext;

        public LocationsService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
