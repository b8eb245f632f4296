/*
 * Provides read and write endpoints for resource plannings, each identified by a composite key of
 * resource code and start date in the route key/{resourceCode}/{dateFrom}. Reads need read
 * permission on "resources", and POST, PUT and DELETE add a write requirement on top of that.
 * Every keyed call strips the time from dateFrom before reaching the repository. Create and update
 * pass along the caller's UserCode claim, or "System" when the claim is absent, so the repository
 * receives who made the change.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.ResourcePlanning;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ResourcePlannings
{
    [Route("api/renriza/ResourcePlannings")]
    [Tags("Resource Plannings")]
    [RequirePermission("resources", AccessLevel.Read)]
    public class ResourcePlanningsController : BaseODataController
    {
        private readonly IResourcePlanningsRepository resourcePlanningsService;

        public ResourcePlanningsController(IResourcePlanningsRepository resourcePlanningsService)
        { this.resourcePlanningsService = resourcePlanningsService; }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ResourcePlanningDto>), 200)]
        public ActionResult<IQueryable<ResourcePlanningDto>> Get() { return Ok(resourcePlanningsService.Get()); }

        /// <summary>
        /// dateFrom binds as a full DateTime, so a route value that carries a time still resolves
        /// to the same planning once .Date sets it to midnight.
        /// </summary>
        [HttpGet("key/{resourceCode}/{dateFrom}")]
        [ProducesResponseType(typeof(ResourcePlanningDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourcePlanningDto>> GetByKey([FromRoute] string resourceCode, [FromRoute] DateTime dateFrom)
        {
            var result = await resourcePlanningsService.GetByKeyAsync(resourceCode, dateFrom.Date);
            if (result == null) return RENRIZANotFound("ResourcePlanning", ("Resource", resourceCode), ("DateFrom", dateFrom.ToString("yyyy-MM-dd")));
            return Ok(result);
        }

        [HttpPost]
        [RequirePermission("resources", AccessLevel.Write)]
        [ProducesResponseType(typeof(ResourcePlanningDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<ResourcePlanningDto>> Post([FromBody] ResourcePlanningDto dto)
        {
            string currentUser = User.FindFirst("UserCode")?.Value ?? "System";
            var result = await resourcePlanningsService.CreateAsync(dto, currentUser);
            // The Location header is built from the created entity's Resource and DateFrom, not
            // from the posted DTO. The date is formatted yyyy-MM-dd to match the keyed route.
            return CreatedAtAction(nameof(GetByKey), new { resourceCode = result.Resource, dateFrom = result.DateFrom.ToString("yyyy-MM-dd") }, result);
        }

        [HttpPut("key/{resourceCode}/{dateFrom}")]
        [RequirePermission("resources", AccessLevel.Write)]
        [ProducesResponseType(typeof(ResourcePlanningDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourcePlanningDto>> Put([FromRoute] string resourceCode, [FromRoute] DateTime dateFrom, [FromBody] ResourcePlanningDto dto)
        {
            string currentUser = User.FindFirst("UserCode")?.Value ?? "System";
            // The route key, the normalised date, the body and the user all go to UpdateAsync
            // together, and its result is returned unchanged with 200.
            var result = await resourcePlanningsService.UpdateAsync(resourceCode, dateFrom.Date, dto, currentUser);
            return Ok(result);
        }

        [HttpDelete("key/{resourceCode}/{dateFrom}")]
        [RequirePermission("resources", AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string resourceCode, [FromRoute] DateTime dateFrom)
        {
            await resourcePlanningsService.DeleteAsync(resourceCode, dateFrom.Date);
            return NoContent();
        }
    }
}
