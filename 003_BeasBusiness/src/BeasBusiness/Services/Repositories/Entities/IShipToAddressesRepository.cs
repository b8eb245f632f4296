/*
 * Read-only contract exposing ship-to addresses as a composable query.
 */
using BeasBusiness.Models.ShipToAddress;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IShipToAddressesRepository
{
    IQueryable<ShipToAddressDto> Get();
}
