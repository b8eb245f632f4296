/*
 * Serves GET api/renriza/ResourceAllocations, returning the repository's queryable of allocation
 * DTOs inside a 200 response. The class-level attribute requires read access on "resources" for
 * every action.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ResourceGroups
{
    [Route("api/renriza/ResourceAllocations")]
    [Tags("ResourceAllocations")]
    [RequirePermission("resources", AccessLevel.Read)]
    public class ResourceAllocationsController : BaseODataController
    {
        private readonly IResourceAllocationsRepository resourceAllocationsService;

        public ResourceAllocationsController(IResourceAllocationsRepository resourceAllocationsService)
        { this.resourceAllocationsService = resourceAllocationsService; }

        /// <summary>
        /// The queryable goes to Ok without being enumerated here, so the query runs only when the
        /// response is written.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ResourceAllocationDto>), 200)]
        public ActionResult<IQueryable<ResourceAllocationDto>> Get() { return Ok(resourceAllocationsService.Get()); }
    }
}
