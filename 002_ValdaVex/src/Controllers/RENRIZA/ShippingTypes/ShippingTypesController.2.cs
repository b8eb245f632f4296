/*
 * Serves shipping types as a read-only list at api/renriza/ShippingTypes; unlike several sibling
 * controllers, it declares no RequirePermission attribute.
 */
using BeasBusiness.Models.ShippingType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ShippingTypes;

[Route("api/renriza/ShippingTypes")]
[Tags("Master Data")]
public class ShippingTypesController : BaseODataController
{
    private readonly IShippingTypesRepository shippingTypesService;

    public ShippingTypesController(IShippingTypesRepository shippingTypesService)
    {
        this.shippingTypesService = shippingTypesService;
    }

    [HttpGet]
    public ActionResult<IQueryable<ShippingTypeDto>> Get()
    {
        // Returns the repository's query without materializing it, so it is evaluated during
        // response serialization.
        return Ok(shippingTypesService.Get());
    }
}
