using GalvoVan.Data;
using GalvoVan.Services.Repositories;

namespace GalvoVan.Services.Implementations.Entities.ShippingTypes
{
    /// <summary>
    /// The shipping type service holds only the injected context and defines no queries of its own.
    /// </summary>
    public class ShippingTypesService : Repositories.Entities.IShippingTypesRepository
    {
        private readonly BriletroDbContext briletroContext;

        public ShippingTypesService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
