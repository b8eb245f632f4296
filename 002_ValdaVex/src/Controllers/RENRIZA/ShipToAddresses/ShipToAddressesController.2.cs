/*
 * Exposes ship-to addresses as a read-only GET endpoint at api/renriza/ShipToAddresses. The class
 * declares the ship-to-addresses View permission, and the endpoint hands the repository's
 * queryable straight back to the caller.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ShipToAddress;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ShipToAddresses;

[Route("api/renriza/ShipToAddresses")]
[Tags("Ship-To Addresses")]
[RequirePermission("ship-to-addresses", AccessLevel.View)]
public class ShipToAddressesController : BaseODataController
{
    private readonly IShipToAddressesRepository shipToAddressesService;

    public ShipToAddressesController(IShipToAddressesRepository shipToAddressesService)
    {
        this.shipToAddressesService = shipToAddressesService;
    }

    [HttpGet]
    public ActionResult<IQueryable<ShipToAddressDto>> Get()
    {
        // The queryable is not enumerated here; it runs when the response is serialized.
        return Ok(shipToAddressesService.Get());
    }
}
