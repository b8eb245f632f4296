/*
 * Serves the standard read, create, update and delete endpoints for resource downtimes, each keyed
 * by a resource code plus an integer internal number. Every action delegates to the downtime
 * repository. The reads rely on the class-level Read permission, while the write actions carry
 * their own Full attribute. Start and stop share this route prefix in a separate controller. Their
 * routes end in a literal segment under POST, so they do not collide with the keyed routes here.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ResourceDowntimes
{
    /// <summary>Gestión de incidencias de recursos</summary>
    /// <remarks>Requires <b>Resources</b> permission (Read).</remarks>
    [Route("api/renriza/ResourceDowntimes")]
    [Tags("Resource Downtimes")]
    [RequirePermission("resources", AccessLevel.Read)]
    public class ResourceDowntimesController : BaseODataController
    {
        /// <summary>
        /// Set once by dependency injection and used by every action.
        /// </summary>
        private readonly IResourceDowntimesRepository resourceDowntimesService;

        public ResourceDowntimesController(IResourceDowntimesRepository resourceDowntimesService)
        {
            this.resourceDowntimesService = resourceDowntimesService;
        }

        /// <summary>
        /// Hands the repository's IQueryable straight to Ok. This action does not enumerate, filter
        /// or page it.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ResourceDowntimeDto>), 200)]
        public ActionResult<IQueryable<ResourceDowntimeDto>> Get() => Ok(resourceDowntimesService.Get());

        /// <summary>
        /// Both route segments together identify one downtime. A non-integer second segment fails
        /// route binding for keyInternalNumber.
        /// </summary>
        [HttpGet("{keyResourceCode}/{keyInternalNumber}")]
        [ProducesResponseType(typeof(ResourceDowntimeDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourceDowntimeDto>> GetByKey([FromRoute] string keyResourceCode, [FromRoute] int keyInternalNumber)
        {
            // A null result is the only not-found signal checked here.
            var dto = await resourceDowntimesService.GetByKeyAsync(keyResourceCode, keyInternalNumber);
            // For example, R1/5 with no match gives a not-found body naming ResourceCode R1 and
            // InternalNumber 5.
            return dto == null ? RENRIZANotFound("Resource Downtime", ("ResourceCode", keyResourceCode), ("InternalNumber", keyInternalNumber)) : Ok(dto);
        }

        /// <summary>
        /// The Location header is built from the created result, not the request, so keys assigned
        /// by the repository are used.
        /// </summary>
        [HttpPost]
        [RequirePermission("resources", AccessLevel.Full)]
        [ProducesResponseType(typeof(ResourceDowntimeDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<ResourceDowntimeDto>> Post([FromBody] ResourceDowntimeDto dto)
        {
            // Missing claims fall back to "System", as in the other write actions.
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            var result = await resourceDowntimesService.CreateAsync(dto, userCode);
            // The anonymous property names must match GetByKey's route parameter names, or link
            // generation fails. For example, ResourceCode R1 with InternalNumber 5 links to
            // api/renriza/ResourceDowntimes/R1/5.
            return CreatedAtAction(nameof(GetByKey), new { keyResourceCode = result.ResourceCode, keyInternalNumber = result.InternalNumber }, result);
        }

        /// <summary>
        /// The route keys, not any key inside the DTO, are passed as the identity to update.
        /// </summary>
        [HttpPut("{keyResourceCode}/{keyInternalNumber}")]
        [RequirePermission("resources", AccessLevel.Full)]
        [ProducesResponseType(typeof(ResourceDowntimeDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourceDowntimeDto>> Put([FromRoute] string keyResourceCode, [FromRoute] int keyInternalNumber, [FromBody] ResourceDowntimeDto dto)
        {
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            // The result is returned as 200 with no null check in this method.
            var result = await resourceDowntimesService.UpdateAsync(keyResourceCode, keyInternalNumber, dto, userCode);
            return Ok(result);
        }

        /// <summary>
        /// No user code is read here, unlike the other writes.
        /// </summary>
        [HttpDelete("{keyResourceCode}/{keyInternalNumber}")]
        [RequirePermission("resources", AccessLevel.Full)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string keyResourceCode, [FromRoute] int keyInternalNumber)
        {
            // Returns 204 once the awaited call completes. Any 404 must come from the repository
            // call itself.
            await resourceDowntimesService.DeleteAsync(keyResourceCode, keyInternalNumber);
            return NoContent();
        }
    }
}
