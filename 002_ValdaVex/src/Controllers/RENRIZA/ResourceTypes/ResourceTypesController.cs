/*
 * Exposes create, read, update and delete endpoints for resource types under
 * api/renriza/ResourceTypes. Each action passes its input straight to IResourceTypesRepository,
 * which does the lookup and persistence. Reads need Read on "resource-types" from the class
 * attribute, and create, update and delete add a Write requirement on top. The route key reaches
 * the repository unchanged, and create and update also pass the caller's user code.
 */
using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.ResourceType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ResourceTypes
{
    /// <summary>
    /// Master data of resource types.
    /// </summary>
    [Route("api/renriza/ResourceTypes")]
    [Tags("Resource Types")]
    [RequirePermission("resource-types", AccessLevel.Read)]
    public class ResourceTypesController : BaseODataController
    {
        /// <summary>
        /// Set once in the constructor; every action goes through it, and the controller keeps no
        /// other state.
        /// </summary>
        private readonly IResourceTypesRepository resourceTypesService;

        public ResourceTypesController(IResourceTypesRepository resourceTypesService)
        {
            this.resourceTypesService = resourceTypesService;
        }

        /// <summary>Returns all resource types.</summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ResourceTypeDto>), 200)]
        public ActionResult<IQueryable<ResourceTypeDto>> Get()
        {
            // Returns the repository's IQueryable as it is, with no ToList here, so the rows are
            // enumerated only when the response is written.
            return Ok(resourceTypesService.Get());
        }

        /// <summary>
        /// Returns one resource type by its key.
        /// </summary>
        [HttpGet("{key}")]
        [OptimisticConcurrency("BEAS_APLATZ_TYPE")]
        [ProducesResponseType(typeof(ResourceTypeDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourceTypeDto>> Get([FromRoute] string key)
        {
            var resourceType = await resourceTypesService.GetByKeyAsync(key);
            // A null from the repository means there is no row for this key. The not-found result
            // names the entity and the key so the client can see which lookup failed.
            if (resourceType == null)
            {
                return RENRIZANotFound("RESOURCE_TYPE", key);
            }
            return Ok(resourceType);
        }

        /// <summary>Creates a resource type.</summary>
        [HttpPost]
        [RequirePermission("resource-types", AccessLevel.Write)]
        [ProducesResponseType(typeof(ResourceTypeDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        public async Task<ActionResult<ResourceTypeDto>> Post([FromBody] ResourceTypeDto dto)
        {
            // Falls back to "System" when the principal has no UserCode claim, so the repository
            // never gets a null user id.
            string userId = User.FindFirst("UserCode")?.Value ?? "System";
            var created = await resourceTypesService.CreateAsync(dto, userId);
            // Builds a 201 whose Location points at the by-key Get action, using created.Code as
            // the key. For example, a created type with Code "MILL" yields a location ending in
            // ResourceTypes/MILL.
            return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
        }

        /// <summary>Updates a resource type.</summary>
        [HttpPut("{key}")]
        [RequirePermission("resource-types", AccessLevel.Write)]
        [OptimisticConcurrency("BEAS_APLATZ_TYPE")]
        [ProducesResponseType(typeof(ResourceTypeDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourceTypeDto>> Put([FromRoute] string key, [FromBody] ResourceTypeDto dto)
        {
            string userId = User.FindFirst("UserCode")?.Value ?? "System";
            // The route key and the body go to the repository separately, so UpdateAsync decides
            // whether they must agree.
            var updated = await resourceTypesService.UpdateAsync(key, dto, userId);
            return Ok(updated);
        }

        /// <summary>Deletes a resource type.</summary>
        [HttpDelete("{key}")]
        [RequirePermission("resource-types", AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // Nothing checks here that the key exists; NoContent is reached only if DeleteAsync
            // returns without throwing.
            await resourceTypesService.DeleteAsync(key);
            return NoContent();
        }
    }
}
