/*
 * Exposes locations as one read-only collection endpoint with no lookup by key. It hands the
 * repository's query straight to the response.
 */
using BeasBusiness.Models.Location;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Locations
{
    /// <summary>
    /// Locations — OData GET only.
    /// </summary>
    [Route("api/renriza/Locations")]
    [Tags("Locations")]
    public class LocationsController : BaseODataController
    {
        private readonly ILocationsRepository locationsService;

        public LocationsController(ILocationsRepository locationsService)
        {
            this.locationsService = locationsService;
        }

        [HttpGet]
        public ActionResult<IQueryable<LocationDto>> Get()
        {
            // This query runs only when the response writes it, not inside this action.
            IQueryable<LocationDto> items = locationsService.Get();
            return Ok(items);
        }
    }
}
