/*
 * Lists price lists and fetches one by integer key, using the injected repository. Unlike the
 * other controllers shown, it carries no RequirePermission attribute.
 */
using BeasBusiness.Models.Item.PriceList;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.PriceLists;

[Route("api/renriza/PriceLists")]
[Tags("Price Lists")]
public class PriceListsController(IPriceListsRepository priceListsService) : BaseODataController
{
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<PriceListDto>), 200)]
    public ActionResult<IQueryable<PriceListDto>> Get() => Ok(priceListsService.Get());

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(PriceListDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<PriceListDto>> Get([FromRoute] int key)
    {
        // When nothing is found, the key is reported under the name ListNum in the not-found
        // response.
        if (await priceListsService.GetByKeyAsync(key) is not { } dto)
            return RENRIZANotFound("Price List", ("ListNum", key));
        return Ok(dto);
    }
}
