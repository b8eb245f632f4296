/*
 * Publishes shipping types as read-only master data through one GET action that returns the
 * repository's queryable. No RequirePermission attribute is applied to this class.
 */
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models;
using BeasBusiness.Models.ShippingType;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.ShippingTypes;

/// <summary>
/// ShippingTypesController — read-only master data.
/// </summary>
[Route("api/renriza/ShippingTypes")]
[Tags("Master Data")]
public class ShippingTypesController : BaseODataController
{
    private readonly IShippingTypesRepository _shippingTypesService;

    public ShippingTypesController(IShippingTypesRepository shippingTypesService)
    {
        _shippingTypesService = shippingTypesService;
    }

    [HttpGet]
    public ActionResult<IQueryable<ShippingTypeDto>> Get()
    {
        // Passed to Ok as-is, without enumeration here.
        return Ok(_shippingTypesService.Get());
    }
}
