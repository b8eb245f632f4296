/*
 * Exposes ship-to addresses only as a composable, read-only query.
 */
using BeasBusiness.Models.ShipToAddress;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IShipToAddressesRepository
{
    IQueryable<ShipToAddressDto> Get();
}
