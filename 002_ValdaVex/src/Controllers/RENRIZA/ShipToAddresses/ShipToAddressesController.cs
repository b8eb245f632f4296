/*
 * Publishes ship-to addresses as a read-only collection: the one GET action returns the
 * repository's queryable, and the class-level attribute requires Read on "ship-to-addresses"
 * before that action runs.
 */
using ValdaVex.Infrastructure.Authorization;
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ShipToAddress;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.ShipToAddresses;

/// <summary>
/// ShipToAddressesController — RENRIZA API controller.
/// Route: /api/renriza/ShipToAddresses
/// </summary>
[Route("api/renriza/ShipToAddresses")]
[Tags("Ship-To Addresses")]
[RequirePermission("ship-to-addresses", AccessLevel.Read)]
public class ShipToAddressesController : BaseODataController
{
    private readonly IShipToAddressesRepository _shipToAddressesService;

    public ShipToAddressesController(IShipToAddressesRepository shipToAddressesService)
    {
        _shipToAddressesService = shipToAddressesService;
    }

    [HttpGet]
    public ActionResult<IQueryable<ShipToAddressDto>> Get()
    {
        // Returned without enumeration; this resource has no key lookup or write action.
        return Ok(_shipToAddressesService.Get());
    }
}
