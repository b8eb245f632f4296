using GalvoVan.Data;
using GalvoVan.Services.Repositories;

namespace GalvoVan.Services.Implementations.Entities.ShipToAddresses
{
    /// <summary>
    /// The ship-to address service holds only the injected context and defines no queries of its
    /// own.
    /// </summary>
    public class ShipToAddressesService : Repositories.Entities.IShipToAddressesRepository
    {
        private readonly BriletroDbContext briletroContext;

        public ShipToAddressesService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
