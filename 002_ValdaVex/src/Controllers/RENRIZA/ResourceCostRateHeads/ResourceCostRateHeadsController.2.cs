/*
 * Exposes create, read, update, duplicate and delete endpoints for resource cost rate heads, each
 * keyed by a string CostRate and handed straight to the injected repository. The class attribute
 * requires read access on resources for every action, and every write action also requires write
 * access. Create, update and duplicate pass GetCurrentUser to the repository. Create and duplicate
 * build their Location header by hand from the returned CostRate in parenthesised-key form instead
 * of generating it from this controller's /{key} routes.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.ResourceCostRate;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.ResourceCostRateHeads
{
    [Route("api/renriza/ResourceCostRateHeads")]
    [Tags("Resource Cost Rate Heads")]
    [RequirePermission("resources", AccessLevel.Read)]
    public class ResourceCostRateHeadsController : BaseODataController
    {
        private readonly IResourceCostRateHeadsRepository resourceCostRateHeadsService;

        public ResourceCostRateHeadsController(IResourceCostRateHeadsRepository resourceCostRateHeadsService)
        {
            this.resourceCostRateHeadsService = resourceCostRateHeadsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ResourceCostRateHeadDto>), 200)]
        public ActionResult<IQueryable<ResourceCostRateHeadDto>> Get()
        {
            // The repository's queryable is returned unchanged, with no filtering here.
            return Ok(resourceCostRateHeadsService.Get());
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(ResourceCostRateHeadDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourceCostRateHeadDto>> Get([FromRoute] string key)
        {
            var result = await resourceCostRateHeadsService.GetByKeyAsync(key);

            if (result == null)
            {
                // A null lookup becomes a not-found response that names CostRate as the key field.
                return RENRIZANotFound("ResourceCostRateHead", ("CostRate", key));
            }

            return Ok(result);
        }

        [HttpPost]
        [RequirePermission("resources", AccessLevel.Write)]
        [ProducesResponseType(typeof(ResourceCostRateHeadDto), 201)]
        [ProducesResponseType(409)]
        public async Task<ActionResult<ResourceCostRateHeadDto>> Post([FromBody] ResourceCostRateHeadDto dto)
        {
            var created = await resourceCostRateHeadsService.CreateAsync(dto, GetCurrentUser());

            // The Location string is formatted literally, so a created CostRate of R1 gives
            // api/renriza/ResourceCostRateHeads('R1').
            return Created($"api/renriza/ResourceCostRateHeads('{created.CostRate}')", created);
        }

        [HttpPut("{key}")]
        [RequirePermission("resources", AccessLevel.Write)]
        [ProducesResponseType(typeof(ResourceCostRateHeadDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourceCostRateHeadDto>> Put([FromRoute] string key, [FromBody] ResourceCostRateHeadDto dto)
        {
            // The route key and the body are passed separately to UpdateAsync; this method does
            // not check that they agree.
            var updated = await resourceCostRateHeadsService.UpdateAsync(key, dto, GetCurrentUser());

            return Ok(updated);
        }

        [HttpPost("{key}/duplicate")]
        [RequirePermission("resources", AccessLevel.Write)]
        [ProducesResponseType(typeof(ResourceCostRateHeadDto), 201)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult<ResourceCostRateHeadDto>> Duplicate([FromRoute] string key, [FromBody] ResourceCostRateHeadDto dto)
        {
            // The route key names the source record and the body is passed alongside it. The
            // Location uses the CostRate of the returned record, so duplicating R1 into R2 points
            // at ResourceCostRateHeads('R2').
            var created = await resourceCostRateHeadsService.DuplicateAsync(key, dto, GetCurrentUser());

            return Created($"api/renriza/ResourceCostRateHeads('{created.CostRate}')", created);
        }

        [HttpDelete("{key}")]
        [RequirePermission("resources", AccessLevel.Write)]
        [ProducesResponseType(204)]
        public async Task<IActionResult> Delete([FromRoute] string key)
        {
            // 204 is the only declared status; any other outcome depends on how DeleteAsync
            // behaves.
            await resourceCostRateHeadsService.DeleteAsync(key);

            return NoContent();
        }
    }
}
