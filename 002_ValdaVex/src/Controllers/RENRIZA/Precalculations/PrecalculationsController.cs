/*
 * Serves precalculation headers: list, single read, item defaults, scale prices, create, update
 * and delete. Creation uses two repositories in sequence: it stores the header, builds its
 * position structure, then reloads the header for the response. Reads need the precalculation Read
 * permission and mutations add Write. The single read and the update share the
 * OptimisticConcurrency filter argument "BEAS_PK_HAUPT".
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Precalculations
{
    [Route("api/renriza/Precalculations")]
    [Tags("Precalculations")]
    [RequirePermission("precalculations", AccessLevel.Read)]
    public class PrecalculationsController : BaseODataController
    {
        private readonly IPrecalculationsRepository precalculationsService;
        /// <summary>
        /// Second repository, used only by Post to build the position structure for a newly created
        /// header.
        /// </summary>
        private readonly IPrecalculationPositionsRepository positionsService;

        public PrecalculationsController(IPrecalculationsRepository precalculationsService, IPrecalculationPositionsRepository positionsService)
        {
            this.precalculationsService = precalculationsService;
            this.positionsService = positionsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<PrecalculationDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<PrecalculationDto>> Get()
        {
            return Ok(precalculationsService.Get());
        }

        /// <summary>
        /// The literal "Defaults" route below outranks this parameter route in attribute routing,
        /// so GET Precalculations/Defaults reaches GetDefaults even though "{key}" has no
        /// constraint.
        /// </summary>
        [HttpGet("{key}")]
        [OptimisticConcurrency("BEAS_PK_HAUPT")]
        [ProducesResponseType(typeof(PrecalculationDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<PrecalculationDto>> Get([FromRoute] int key)
        {
            PrecalculationDto entity = await precalculationsService.GetByKeyAsync(key);
            if (entity is null)
            {
                // A null from the repository is the only not-found path in this action.
                return RENRIZANotFound("PRECALCULATION", key);
            }
            return Ok(entity);
        }

        [HttpGet("Defaults")]
        [ProducesResponseType(typeof(PrecalculationDefaultsDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<PrecalculationDefaultsDto>> GetDefaults([FromQuery] string itemCode, CancellationToken ct)
        {
            // The item code goes to the repository as given, together with the request's
            // cancellation token.
            PrecalculationDefaultsDto result = await precalculationsService.GetDefaultsAsync(itemCode, ct);
            return Ok(result);
        }

        [HttpGet("{key:int}/ScalePrices")]
        [ProducesResponseType(typeof(List<PrecalculationScaleStepDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<List<PrecalculationScaleStepDto>>> GetScalePrices([FromRoute] int key)
        {
            // The repository's list is returned as is; this action has no not-found branch of its
            // own.
            List<PrecalculationScaleStepDto> result = await precalculationsService.GetScalePricesAsync(key);
            return Ok(result);
        }

        [HttpPost]
        [RequirePermission("precalculations", AccessLevel.Write)]
        [ProducesResponseType(typeof(PrecalculationDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<PrecalculationDto>> Post([FromBody] PrecalculationDto dto)
        {
            string user = GetCurrentUser();
            PrecalculationDto created = await precalculationsService.CreateAsync(dto, user);
            // This call must follow CreateAsync because it needs the new Id. Passing
            // CancellationToken.None means a client disconnect does not cancel the structure build
            // through this token.
            await positionsService.BuildNewStructureAsync(created.Id, CancellationToken.None);
            // The header is reloaded so the response reflects what the build added; if the reload
            // returns null, the header from CreateAsync is returned instead.
            PrecalculationDto full = await precalculationsService.GetByKeyAsync(created.Id);
            created = full ?? created;
            // As with post-calculations, the key route value gives a Location such as
            // Precalculations/12 for Id 12.
            return CreatedAtAction(nameof(Get), new { key = created.Id }, created);
        }

        [HttpPut("{key}")]
        [RequirePermission("precalculations", AccessLevel.Write)]
        [OptimisticConcurrency("BEAS_PK_HAUPT")]
        [ProducesResponseType(typeof(PrecalculationDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<PrecalculationDto>> Put([FromRoute] int key, [FromBody] PrecalculationDto dto)
        {
            string user = GetCurrentUser();
            // There is no null check here; any not-found response depends on UpdateAsync.
            PrecalculationDto updated = await precalculationsService.UpdateAsync(key, dto, user);
            return Ok(updated);
        }

        [HttpDelete("{key}")]
        [RequirePermission("precalculations", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<IActionResult> Delete([FromRoute] int key)
        {
            await precalculationsService.DeleteAsync(key);
            // Returns 204 once DeleteAsync completes; the method has no not-found or conflict
            // branch of its own.
            return NoContent();
        }
    }
}
