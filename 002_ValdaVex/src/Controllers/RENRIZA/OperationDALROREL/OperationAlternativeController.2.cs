/*
 * Serves HTTP reads and writes for operation alternative records, and every action hands its work
 * straight to the injected repository. The list action returns the repository's query for the
 * response to enumerate. The keyed read turns a null result into a not-found reply. Create, update
 * and delete also pass the caller from GetCurrentUser, along with the body or the route keys. A
 * record is addressed by two route segments, an operation code string and an integer position id,
 * and the create reply links back to the keyed read through those same names.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Routing;
using BeasBusiness.Models.Operation.OperationDALROREL;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.OperationDALROREL
{
    /// <summary>
    /// Each keyed action appends its two-segment template to this base path, so one record lives at
    /// api/renriza/OperationAlternative/{code}/{position}.
    /// </summary>
    [Route("api/renriza/OperationAlternative")]
    [Tags("Operation Alternative")]
    [RequirePermission("operation-catalogs", AccessLevel.Read)]
    public class OperationAlternativeController(IOperationDALRORELRepository dalrorelRepository) : BaseODataController
    {
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<OperationAlternativeDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<OperationAlternativeDto>> Get()
        {
            // The query is not enumerated here, so its rows are read only when the response body
            // is serialized.
            return Ok(dalrorelRepository.GetAlternativeResources());
        }

        [HttpGet("{keyOperationCode}/{keyAlternativePositionId}")]
        [ProducesResponseType(typeof(OperationAlternativeDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationAlternativeDto>> Get([FromRoute] string keyOperationCode, [FromRoute] int keyAlternativePositionId)
        {
            var entity = await dalrorelRepository.GetAlternativeAsync(keyOperationCode, keyAlternativePositionId);
            // When no record matches the pair, the reply is a not-found result naming the entity
            // and both key values, not an empty 200.
            if (entity is null)
                return RENRIZANotFound("Operation Alternative", ("OperationCode", keyOperationCode), ("AlternativePositionId", keyAlternativePositionId));
            return Ok(entity);
        }

        [HttpPost]
        [RequirePermission("operation-catalogs", AccessLevel.Admin)]
        [ProducesResponseType(typeof(OperationAlternativeDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<ActionResult<OperationAlternativeDto>> Post([FromBody] OperationAlternativeDto dto)
        {
            var user = GetCurrentUser();
            var result = await dalrorelRepository.CreateAlternativeAsync(dto, user);
            // These anonymous member names must match the keyed Get's route parameters, or
            // building the Location header fails. A result with OperationCode "OP10" and
            // AlternativePositionId 2 points to .../OperationAlternative/OP10/2.
            return CreatedAtAction(nameof(Get), new { keyOperationCode = result.OperationCode, keyAlternativePositionId = result.AlternativePositionId }, result);
        }

        [HttpPut("{keyOperationCode}/{keyAlternativePositionId}")]
        [RequirePermission("operation-catalogs", AccessLevel.Admin)]
        [ProducesResponseType(typeof(OperationAlternativeDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationAlternativeDto>> Put([FromRoute] string keyOperationCode, [FromRoute] int keyAlternativePositionId, [FromBody] OperationAlternativeDto dto)
        {
            var user = GetCurrentUser();
            // Nothing is checked here; whatever the repository returns for the route keys goes
            // back with status 200.
            var result = await dalrorelRepository.UpdateAlternativeAsync(keyOperationCode, keyAlternativePositionId, dto, user);
            return Ok(result);
        }

        [HttpDelete("{keyOperationCode}/{keyAlternativePositionId}")]
        [RequirePermission("operation-catalogs", AccessLevel.Admin)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete([FromRoute] string keyOperationCode, [FromRoute] int keyAlternativePositionId)
        {
            var user = GetCurrentUser();
            await dalrorelRepository.DeleteAsync(keyOperationCode, keyAlternativePositionId, user);
            // The reply carries no body, so a client that needs the record's last state must read
            // it before calling delete.
            return NoContent();
        }
    }
}
