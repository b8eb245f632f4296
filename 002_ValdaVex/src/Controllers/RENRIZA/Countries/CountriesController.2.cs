/*
 * Lists countries through one GET that returns the repository's query in a 200 response; the class
 * carries no RequirePermission attribute of its own.
 */
using BeasBusiness.Models.Country;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Countries;

[Route("api/renriza/Countries")]
[Tags("Master Data")]
public class CountriesController : BaseODataController
{
    private readonly ICountriesRepository countriesService;

    public CountriesController(ICountriesRepository countriesService)
    {
        this.countriesService = countriesService;
    }

    [HttpGet]
    public ActionResult<IQueryable<CountryDto>> Get()
    {
        return this.Ok(countriesService.Get());
    }
}
