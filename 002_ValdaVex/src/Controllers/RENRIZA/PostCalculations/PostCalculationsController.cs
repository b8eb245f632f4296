/*
 * Provides list, single-read, create, update and delete endpoints for post-calculation headers,
 * each delegating to the injected repository. Reads need the post-calculation Read permission, and
 * create, update and delete add Write. The single read and the update carry the same
 * OptimisticConcurrency filter argument, "BEAS_POSTCALC_HEADER", so keep the two matching when
 * changing either. Create answers with a route pointing back to the single read.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.PostCalculation;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.PostCalculations
{
    [Route("api/renriza/PostCalculations")]
    [Tags("Post-calculations")]
    [RequirePermission("post-calculations", AccessLevel.Read)]
    public class PostCalculationsController : BaseODataController
    {
        private readonly IPostCalculationsRepository postCalculationsService;

        public PostCalculationsController(IPostCalculationsRepository postCalculationsService)
        {
            this.postCalculationsService = postCalculationsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<PostCalculationDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<PostCalculationDto>> Get()
        {
            // The repository's query is returned unenumerated inside a 200 response.
            return Ok(postCalculationsService.Get());
        }

        [HttpGet("{key}")]
        [OptimisticConcurrency("BEAS_POSTCALC_HEADER")]
        [ProducesResponseType(typeof(PostCalculationDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<PostCalculationDto>> Get([FromRoute] int key)
        {
            PostCalculationDto entity = await postCalculationsService.GetByKeyAsync(key);
            if (entity is null)
            {
                // A null from the repository is the only not-found path in this action.
                return RENRIZANotFound("POST_CALCULATION", key);
            }
            return Ok(entity);
        }

        [HttpPost]
        [RequirePermission("post-calculations", AccessLevel.Write)]
        [ProducesResponseType(typeof(PostCalculationDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<PostCalculationDto>> Post([FromBody] PostCalculationDto dto)
        {
            string user = GetCurrentUser();
            PostCalculationDto created = await postCalculationsService.CreateAsync(dto, user);
            // nameof(Get) names both Get overloads, and supplying the key route value selects the
            // "{key}" route. A created header with Id 57 therefore gets a Location ending in
            // PostCalculations/57.
            return CreatedAtAction(nameof(Get), new { key = created.Id }, created);
        }

        [HttpPut("{key}")]
        [RequirePermission("post-calculations", AccessLevel.Write)]
        [OptimisticConcurrency("BEAS_POSTCALC_HEADER")]
        [ProducesResponseType(typeof(PostCalculationDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<PostCalculationDto>> Put([FromRoute] int key, [FromBody] PostCalculationDto dto)
        {
            string user = GetCurrentUser();
            // There is no null check here; any not-found response depends on UpdateAsync.
            PostCalculationDto updated = await postCalculationsService.UpdateAsync(key, dto, user);
            return Ok(updated);
        }

        [HttpDelete("{key}")]
        [RequirePermission("post-calculations", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult> Delete([FromRoute] int key)
        {
            // Returns 204 once DeleteAsync completes; the 404 and 409 statuses listed above are
            // not produced in this method itself.
            await postCalculationsService.DeleteAsync(key);
            return NoContent();
        }
    }
}
