/*
 * Exposes list, lookup, create, update, duplicate and delete operations for resource cost rate
 * heads, keyed by cost rate name. Reading needs Read access on "resources", and each write action
 * also needs Edit. Each action hands its arguments, plus the current user for writes, to an
 * injected repository. Create and Duplicate build a Location value from the CostRate that the
 * repository returns.
 */
namespace ValdaVex.Controllers.RENRIZA.ResourceCostRateHeads
{
    using BeasBusiness.Models.Resource.ResourceCostRate;
    using BeasBusiness.Services.Repositories.Entities;
    using ValdaVex.Infrastructure.Authorization;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// Cost-rate heads (versions) for resources.
    /// </summary>
    [Route("api/renriza/ResourceCostRateHeads")]
    [Tags("Resource Cost Rate Heads")]
    [RequirePermission("resources", BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class ResourceCostRateHeadsController : BaseODataController
    {
        /// <summary>
        /// Every action delegates to this repository; the controller keeps no state of its own.
        /// </summary>
        private readonly IResourceCostRateHeadsRepository resourceCostRateHeadsService;

        public ResourceCostRateHeadsController(
            IResourceCostRateHeadsRepository resourceCostRateHeadsService)
        {
            this.resourceCostRateHeadsService = resourceCostRateHeadsService;
        }

        /// <summary>
        /// List all resource cost rate heads.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ResourceCostRateHeadDto>), 200)]
        public ActionResult<IQueryable<ResourceCostRateHeadDto>> Get()
        {
            // Hands back the repository's queryable through Ok without narrowing it.
            return Ok(resourceCostRateHeadsService.Get());
        }

        /// <summary>
        /// Get a resource cost rate head by its key (cost rate name).
        /// </summary>
        [HttpGet("{key}")]
        [ProducesResponseType(typeof(ResourceCostRateHeadDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourceCostRateHeadDto>> Get([FromRoute] string key)
        {
            // The pattern match only succeeds on a non-null ResourceCostRateHeadDto, so a null
            // lookup falls through to the not-found response.
            if (await resourceCostRateHeadsService.GetByKeyAsync(key) is ResourceCostRateHeadDto costRateHead)
            {
                return Ok(costRateHead);
            }
            // The "COST_RATE" code plus the requested key identify what was missing.
            return RENRIZANotFound("COST_RATE", key);
        }

        /// <summary>
        /// Create a new resource cost rate head.
        /// </summary>
        [HttpPost]
        [RequirePermission("resources", BeasBusiness.Models.Permission.AccessLevel.Edit)]
        [ProducesResponseType(typeof(ResourceCostRateHeadDto), 201)]
        [ProducesResponseType(409)]
        public async Task<ActionResult<ResourceCostRateHeadDto>> Post([FromBody] ResourceCostRateHeadDto dto)
        {
            // GetCurrentUser() is passed with the DTO so the repository receives the acting user
            // alongside the new head.
            ResourceCostRateHeadDto created = await resourceCostRateHeadsService.CreateAsync(dto, GetCurrentUser());
            // The Location value is built by string concatenation from the returned name; for
            // CostRate "STD" it is api/renriza/ResourceCostRateHeads('STD').
            return Created("api/renriza/ResourceCostRateHeads('" + created.CostRate + "')", created);
        }

        /// <summary>
        /// Update an existing resource cost rate head.
        /// </summary>
        [HttpPut("{key}")]
        [RequirePermission("resources", BeasBusiness.Models.Permission.AccessLevel.Edit)]
        [ProducesResponseType(typeof(ResourceCostRateHeadDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourceCostRateHeadDto>> Put(
            [FromRoute] string key,
            [FromBody] ResourceCostRateHeadDto dto)
        {
            // Both the route key and the body go to the repository, which decides how they
            // combine; the updated head it returns is sent back with 200.
            ResourceCostRateHeadDto updated = await resourceCostRateHeadsService.UpdateAsync(key, dto, GetCurrentUser());
            return Ok(updated);
        }

        /// <summary>
        /// Duplicate an existing resource cost rate head into a new one.
        /// </summary>
        [HttpPost("{key}/duplicate")]
        [RequirePermission("resources", BeasBusiness.Models.Permission.AccessLevel.Edit)]
        [ProducesResponseType(typeof(ResourceCostRateHeadDto), 201)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult<ResourceCostRateHeadDto>> Duplicate(
            [FromRoute] string key,
            [FromBody] ResourceCostRateHeadDto dto)
        {
            // The route key names the source head and the body describes the copy; the returned
            // head is the new one.
            ResourceCostRateHeadDto created = await resourceCostRateHeadsService.DuplicateAsync(key, dto, GetCurrentUser());
            // Location uses the new head's CostRate, not the source key, so it points at the copy.
            return Created("api/renriza/ResourceCostRateHeads('" + created.CostRate + "')", created);
        }

        /// <summary>
        /// Delete a resource cost rate head.
        /// </summary>
        [HttpDelete("{key}")]
        [RequirePermission("resources", BeasBusiness.Models.Permission.AccessLevel.Edit)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        public async Task<IActionResult> Delete([FromRoute] string key)
        {
            // Returns 204 with no body once the repository call completes.
            await resourceCostRateHeadsService.DeleteAsync(key);
            return NoContent();
        }
    }
}
