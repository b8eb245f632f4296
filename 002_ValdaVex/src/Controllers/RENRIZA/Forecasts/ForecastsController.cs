/*
 * Exposes a single read-only GET at /api/renriza/Forecasts that returns the repository's forecast
 * query, gated by the mrp-scenarios read permission.
 */
using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Forecast;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace ValdaVex.Controllers.RENRIZA.Forecasts;

/// <summary>
/// /api/renriza/Forecasts.
/// Read controller over BEAS_LIEFERPLAN.
/// </summary>
[Route("api/renriza/Forecasts")]
[Tags("Forecasts")]
[RequirePermission("mrp-scenarios", AccessLevel.Read)]
public class ForecastsController : BaseODataController
{
   private readonly IForecastsRepository forecastsService;

   public ForecastsController(IForecastsRepository forecastsService)
   {
      this.forecastsService = forecastsService;
   }

   [HttpGet]
   [ProducesResponseType(typeof(IQueryable<ForecastDto>), 200)]
   public ActionResult<IQueryable<ForecastDto>> Get()
   {
      // Returns the repository query as given; this method adds no filter, sort or paging of its
      // own.
      return Ok(forecastsService.Get());
   }
}
