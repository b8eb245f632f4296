using GalvoVan.Data;
using GalvoVan.Models.ShipToAddress;
using GalvoVan.Services.Repositories.Entities;
using GalvoVan.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.ShipToAddresses
{
    /// <summary>
    /// Service class for ShipToAddresses-related operations
    /// </summary>
    public class ShipToAddressesService : IShipToAddressesRepository
    {
        /// <summary>
        /// Injected context, held for the service's lifetime; it is the only state of this service.
        /// </summary>
        private readonly BriletroDbContext briletroContext;
        public ShipToAddressesService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
