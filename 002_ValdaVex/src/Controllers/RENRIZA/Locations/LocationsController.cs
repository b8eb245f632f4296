/*
 * Returns location records as the repository's unmaterialized query, to callers with read access
 * to either "resources" or "personnel". Its Get declares no ProducesResponseType, unlike the other
 * list endpoints here.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Controllers.RENRIZA.Locations
{
    [Route("api/renriza/Locations")]
    [Tags("Locations")]
    [RequirePermissionAny(AccessLevel.Read, "resources", "personnel")]
    public class LocationsController : BaseODataController
    {
        private readonly ILocationsRepository locationsService;
        public LocationsController(ILocationsRepository locationsService)
        {
            this.locationsService = locationsService;
        }

        [HttpGet]
        public ActionResult<IQueryable<BeasBusiness.Models.Location.LocationDto>> Get()
        {
            // The repository's IQueryable is passed to Ok without being enumerated.
            return Ok(locationsService.Get());
        }
    }
}
