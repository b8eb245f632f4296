/*
 * Exposes price lists read-only over HTTP, with a list endpoint and a lookup by integer key. Both
 * actions hand all data access to the injected repository.
 */
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.Item.PriceList;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.PriceLists;

[Route("api/renriza/PriceLists")]
[Tags("Price Lists")]
public class PriceListsController : BaseODataController
{
    private readonly IPriceListsRepository priceListsService;

    public PriceListsController(IPriceListsRepository priceListsService)
    {
        this.priceListsService = priceListsService;
    }

    /// <summary>
    /// Gets all price lists
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<PriceListDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<PriceListDto>> Get()
    {
        // The queryable is returned without being enumerated here, so the query runs only when the
        // response is written.
        return Ok(priceListsService.Get());
    }

    /// <summary>
    /// Gets a price list by key
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(PriceListDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PriceListDto>> Get([FromRoute] int key)
    {
        // A null from the repository means no price list has this key, and the base-class helper
        // turns that into the not-found response, using the entity code and the key.
        var result = await priceListsService.GetByKeyAsync(key);

        if (result == null)
        {
            return RENRIZANotFound("PRICE_LIST", key);
        }

        return Ok(result);
    }

}
