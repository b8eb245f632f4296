/*
 * Serves currencies read-only: one GET returns the full repository query, and the other looks up a
 * single currency by its route key and turns a missing entry into a not-found reply.
 */
using BeasBusiness.Models.Item.Currency;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Currencies;

[Route("api/renriza/Currencies")]
[Tags("Currencies")]
public class CurrenciesController : BaseODataController
{
    private readonly ICurrenciesRepository currenciesService;

    public CurrenciesController(ICurrenciesRepository currenciesService)
    {
        this.currenciesService = currenciesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<CurrencyDto>), 200)]
    public ActionResult<IQueryable<CurrencyDto>> Get()
    {
        return this.Ok(this.currenciesService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(CurrencyDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<CurrencyDto>> Get([FromRoute] string key)
    {
        // The key is passed on as the raw route string; a null result is the only case mapped to
        // 404, reported as entity "Currency" with the key under "Code".
        var result = await this.currenciesService.GetByKeyAsync(key);
        if (result == null)
            return RENRIZANotFound("Currency", ("Code", key));
        return Ok(result);
    }
}
