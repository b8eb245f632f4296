/*
 * Exposes a single read-only GET at api/renriza/ResourceCalendars that wraps the repository's
 * calendar queryable in a 200 result, with read permission on "resources" enforced for the whole
 * class.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ResourceGroups
{
    [Route("api/renriza/ResourceCalendars")]
    [Tags("ResourceCalendars")]
    [RequirePermission("resources", AccessLevel.Read)]
    public class ResourceCalendarsController : BaseODataController
    {
        /// <summary>
        /// The injected repository is the controller's only data source and is never reassigned
        /// after construction.
        /// </summary>
        private readonly IResourceCalendarsRepository resourceCalendarsService;

        public ResourceCalendarsController(IResourceCalendarsRepository resourceCalendarsService)
        { this.resourceCalendarsService = resourceCalendarsService; }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ResourceCalendarDto>), 200)]
        public ActionResult<IQueryable<ResourceCalendarDto>> Get() { return Ok(resourceCalendarsService.Get()); }
    }
}
