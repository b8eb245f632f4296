/*
 * Serves interruptions identified by a two-part key, a string AplatzId plus an integer IntNr,
 * through a list query, a single read, create, update and delete. All actions go through the
 * injected repository. The single read builds its own filter on the repository's queryable instead
 * of calling a key lookup. Because of the :int route constraint, a non-numeric second segment
 * never matches the keyed routes.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Interruption;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.Interruptions
{
    [Route("api/renriza/Interruptions")]
    [Tags("Interruptions")]
    [RequirePermission(Constants.Modules.Interruptions, AccessLevel.Read)]
    public class InterruptionsController : BaseODataController
    {
        private readonly IInterruptionsRepository _interruptionsService;

        public InterruptionsController(IInterruptionsRepository interruptionsService)
        {
            _interruptionsService = interruptionsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<InterruptionDto>), 200)]
        public ActionResult<IQueryable<InterruptionDto>> Get()
        {
            return Ok(_interruptionsService.Get());
        }

        [HttpGet("{keyAplatzId}/{keyIntNr:int}")]
        [ProducesResponseType(typeof(InterruptionDto), 200)]
        [ProducesResponseType(404)]
        public ActionResult<InterruptionDto> Get([FromRoute] string keyAplatzId, [FromRoute] int keyIntNr)
        {
            // Tracking is switched off because the row is only read and returned. The composite
            // key is then matched and the first hit is taken synchronously; null means no row
            // matched.
            var result = _interruptionsService.Get()
                .AsNoTracking()
                .Where(x => x.AplatzId == keyAplatzId && x.IntNr == keyIntNr)
                .FirstOrDefault();
            if (result == null)
                return RENRIZANotFound("Interruption", ("AplatzId", keyAplatzId), ("IntNr", keyIntNr.ToString()));
            return Ok(result);
        }

        [HttpPost]
        [RequirePermission(Constants.Modules.Interruptions, AccessLevel.Write)]
        [ProducesResponseType(typeof(InterruptionDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<InterruptionDto>> Post([FromBody] InterruptionDto dto)
        {
            var user = GetCurrentUser();
            var result = await _interruptionsService.CreateAsync(dto, user);
            // Both key parts come from the created result, so the Location targets the keyed Get.
            // For example, AplatzId M1 and IntNr 3 give api/renriza/Interruptions/M1/3.
            return CreatedAtAction(nameof(Get), new { keyAplatzId = result.AplatzId, keyIntNr = result.IntNr }, result);
        }

        [HttpPut("{keyAplatzId}/{keyIntNr:int}")]
        [RequirePermission(Constants.Modules.Interruptions, AccessLevel.Write)]
        [ProducesResponseType(typeof(InterruptionDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<InterruptionDto>> Put(
            [FromRoute] string keyAplatzId, [FromRoute] int keyIntNr,
            [FromBody] InterruptionDto dto)
        {
            var user = GetCurrentUser();
            // Both route key parts and the body go to UpdateAsync along with the current user; the
            // controller performs no lookup before this call.
            var result = await _interruptionsService.UpdateAsync(keyAplatzId, keyIntNr, dto, user);
            return Ok(result);
        }

        [HttpDelete("{keyAplatzId}/{keyIntNr:int}")]
        [RequirePermission(Constants.Modules.Interruptions, AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string keyAplatzId, [FromRoute] int keyIntNr)
        {
            await _interruptionsService.DeleteAsync(keyAplatzId, keyIntNr);
            return NoContent();
        }
    }
}
