/*
 * Serves interruption reasons over HTTP through two filtered list queries, a lookup by a single
 * string key, and create, update and delete calls. Every action forwards to the injected
 * repository and only shapes the HTTP result. Reads need the module's Read permission, and the
 * three mutating actions also declare a Write requirement. Create and update pass the current user
 * to the repository; delete does not.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.InterruptionReasons
{
    [Route("api/renriza/InterruptionReasons")]
    [Tags(Constants.ModuleTags.InterruptionReasons)]
    [RequirePermission(Constants.Modules.InterruptionReasons, AccessLevel.Read)]
    public class InterruptionReasonsController : BaseODataController
    {
        private readonly IInterruptionReasonsRepository _interruptionReasonsService;

        public InterruptionReasonsController(IInterruptionReasonsRepository interruptionReasonsService)
        {
            _interruptionReasonsService = interruptionReasonsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<InterruptionReasonDto>), 200)]
        public ActionResult<IQueryable<InterruptionReasonDto>> Get()
        {
            return Ok(_interruptionReasonsService.Get());
        }

        /// <summary>
        /// The three query values are optional and arrive as null when absent. They are passed
        /// unchanged to the repository, which decides how each one narrows the list.
        /// </summary>
        [HttpGet("Cfl")]
        [ProducesResponseType(typeof(IQueryable<InterruptionReasonDto>), 200)]
        public ActionResult<IQueryable<InterruptionReasonDto>> GetForCfl(
            [FromQuery] string? resourceType = null,
            [FromQuery] string? user = null,
            [FromQuery] string? aplatzId = null)
        {
            return Ok(_interruptionReasonsService.GetForCfl(resourceType, user, aplatzId));
        }

        /// <summary>
        /// Takes the same three optional filters as the Cfl route but calls a separate repository
        /// method for the dropdown variant.
        /// </summary>
        [HttpGet("CflDropdown")]
        [ProducesResponseType(typeof(IQueryable<InterruptionReasonDto>), 200)]
        public ActionResult<IQueryable<InterruptionReasonDto>> GetForCflDropdown(
            [FromQuery] string? resourceType = null,
            [FromQuery] string? user = null,
            [FromQuery] string? aplatzId = null)
        {
            return Ok(_interruptionReasonsService.GetForCflDropdown(resourceType, user, aplatzId));
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(InterruptionReasonDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<InterruptionReasonDto>> Get([FromRoute] string key)
        {
            var result = await _interruptionReasonsService.GetByKeyAsync(key);
            // A null from the repository becomes the shared not-found response, naming the entity
            // and the ReasonId that was requested.
            if (result == null)
                return RENRIZANotFound("Interruption Reason", ("ReasonId", key));
            return Ok(result);
        }

        [HttpPost]
        [RequirePermission(Constants.Modules.InterruptionReasons, AccessLevel.Write)]
        [ProducesResponseType(typeof(InterruptionReasonDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<InterruptionReasonDto>> Post([FromBody] InterruptionReasonDto dto)
        {
            var user = GetCurrentUser();
            var result = await _interruptionReasonsService.CreateAsync(dto, user);
            // The Location header points back at the single-key Get and is built from the ReasonId
            // the repository returned. For example, a created reason with ReasonId R1 yields
            // api/renriza/InterruptionReasons/R1.
            return CreatedAtAction(nameof(Get), new { key = result.ReasonId }, result);
        }

        [HttpPut("{key}")]
        [RequirePermission(Constants.Modules.InterruptionReasons, AccessLevel.Write)]
        [ProducesResponseType(typeof(InterruptionReasonDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<InterruptionReasonDto>> Put(
            [FromRoute] string key, [FromBody] InterruptionReasonDto dto)
        {
            var user = GetCurrentUser();
            // No existence check happens here; any lookup the update needs is left to UpdateAsync,
            // and its result is returned with status 200.
            var result = await _interruptionReasonsService.UpdateAsync(key, dto, user);
            return Ok(result);
        }

        [HttpDelete("{key}")]
        [RequirePermission(Constants.Modules.InterruptionReasons, AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            await _interruptionReasonsService.DeleteAsync(key);
            return NoContent();
        }
    }
}
