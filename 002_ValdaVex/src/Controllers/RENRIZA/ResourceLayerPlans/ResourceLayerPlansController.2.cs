/*
 * Publishes the repository's layer-plan queryable at GET api/renriza/ResourceLayerPlans as a 200
 * result, gated by read permission on "resources".
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.LayerPlan;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ResourceLayerPlans
{
    [Route("api/renriza/ResourceLayerPlans")]
    [Tags("Resource Layer Plans")]
    [RequirePermission("resources", AccessLevel.Read)]
    public class ResourceLayerPlansController : BaseODataController
    {
        private readonly IResourceLayerPlansRepository resourceLayerPlansService;

        public ResourceLayerPlansController(IResourceLayerPlansRepository resourceLayerPlansService)
        { this.resourceLayerPlansService = resourceLayerPlansService; }

        /// <summary>
        /// Unlike the other controllers here, this action declares no ProducesResponseType, so API
        /// descriptions rely on its ActionResult signature alone.
        /// </summary>
        [HttpGet]
        public ActionResult<IQueryable<ResourceLayerPlanDto>> Get() { return Ok(resourceLayerPlansService.Get()); }
    }
}
