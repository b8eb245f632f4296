/*
 * Serves currency data at api/renriza/Currencies under RequirePermissionAny at Read level over
 * four permission names. The parameterless GET returns the repository's Get result as is, while
 * GET {key} awaits a single lookup and turns a null result into the shared not-found response.
 */
using System.Linq;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Item.Currency;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Currencies;

[Route("api/renriza/Currencies")]
[Tags("Currencies")]
[RequirePermissionAny(AccessLevel.Read, "routing-headers", "items", "work-orders", "work-order-positions")]
public class CurrenciesController : BaseODataController
{
    private readonly ICurrenciesRepository _currenciesService;

    public CurrenciesController(ICurrenciesRepository currenciesService)
    {
        _currenciesService = currenciesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<CurrencyDto>), 200)]
    public ActionResult<IQueryable<CurrencyDto>> Get()
    {
        return Ok(_currenciesService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(CurrencyDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<CurrencyDto>> Get([FromRoute] string key)
    {
        var result = await _currenciesService.GetByKeyAsync(key);
        // A null from GetByKeyAsync is the only not-found signal; the label "CURRENCY" and the raw
        // key go into RENRIZANotFound.
        if (result == null)
        {
            return RENRIZANotFound("CURRENCY", key);
        }
        return Ok(result);
    }
}
