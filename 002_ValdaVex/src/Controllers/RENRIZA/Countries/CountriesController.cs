/*
 * Offers a single GET at api/renriza/Countries that hands back the countries repository's Get
 * result in a 200 OK, under RequirePermissionAny at Read level over "work-orders" and "items".
 * There is no lookup by key and no write action.
 */
using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Country;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Countries;

[Route("api/renriza/Countries")]
[Tags("Master Data")]
[RequirePermissionAny(AccessLevel.Read, "work-orders", "items")]
public class CountriesController : BaseODataController
{
    private readonly ICountriesRepository _countriesService;

    public CountriesController(ICountriesRepository countriesService)
    {
        _countriesService = countriesService;
    }

    [HttpGet]
    public ActionResult<IQueryable<CountryDto>> Get()
    {
        return Ok(_countriesService.Get());
    }
}
