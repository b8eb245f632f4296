/*
 * Exposes ship-to addresses as a read-only query. Get projects each untracked row of the
 * ShipToAddresses set into a DTO through the mapper, and returns an IQueryable, so any filtering
 * or paging that callers add still runs in the database.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.ShipToAddress;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ShipToAddresses
{
    /// <summary>
    /// Service class for ShipToAddresses-related operations
    /// </summary>
    public class ShipToAddressesService : IShipToAddressesRepository
    {
        public IQueryable<global::BeasBusiness.Models.ShipToAddress.ShipToAddressDto> Get() => beasContext.ShipToAddresses.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.ShipToAddress.ShipToAddressMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;
        public ShipToAddressesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
