/*
 * Implements the ship-to address repository interface and keeps the database context passed to its
 * constructor; no shown member reads that context yet.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories;

namespace BeasBusiness.Services.Implementations.Entities.ShipToAddresses
{
    public class ShipToAddressesService : Repositories.Entities.IShipToAddressesRepository
    {
        private readonly BeasDbContext beasContext;

        public ShipToAddressesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
