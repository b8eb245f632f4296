/*
 * Exposes the same read, create, update and delete flow as the other operation endpoints, here for
 * parallel records keyed by operation code and parallel position id. Every action calls the one
 * injected repository and adds no logic beyond shaping the HTTP reply. Reads need Read access on
 * the operation-catalogs permission. Writes also carry an Admin requirement on that same key and
 * send along the current user from the base controller.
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
    /// Keyed routes below extend this path with the code segment first and the integer position
    /// second.
    /// </summary>
    [Route("api/renriza/OperationParallel")]
    [Tags("Operation Parallel")]
    [RequirePermission("operation-catalogs", AccessLevel.Read)]
    public class OperationParallelController(IOperationDALRORELRepository dalrorelRepository) : BaseODataController
    {
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<OperationParallelDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<OperationParallelDto>> Get()
        {
            // Because an unexecuted query is wrapped in Ok, the repository's data is read while
            // the response is being written.
            return Ok(dalrorelRepository.GetParallelResources());
        }

        [HttpGet("{keyOperationCode}/{keyParallelPositionId}")]
        [ProducesResponseType(typeof(OperationParallelDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationParallelDto>> Get([FromRoute] string keyOperationCode, [FromRoute] int keyParallelPositionId)
        {
            var entity = await dalrorelRepository.GetParallelAsync(keyOperationCode, keyParallelPositionId);
            // A null lookup becomes a not-found reply that lists OperationCode and
            // ParallelPositionId with the values that were asked for.
            if (entity is null)
                return RENRIZANotFound("Operation Parallel", ("OperationCode", keyOperationCode), ("ParallelPositionId", keyParallelPositionId));
            return Ok(entity);
        }

        [HttpPost]
        [RequirePermission("operation-catalogs", AccessLevel.Admin)]
        [ProducesResponseType(typeof(OperationParallelDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<ActionResult<OperationParallelDto>> Post([FromBody] OperationParallelDto dto)
        {
            var user = GetCurrentUser();
            var result = await dalrorelRepository.CreateParallelAsync(dto, user);
            // Both key values come from the stored result, not the request body, so the Location
            // header follows whatever the repository assigned. OperationCode "OP10" with
            // ParallelPositionId 4 yields .../OperationParallel/OP10/4.
            return CreatedAtAction(nameof(Get), new { keyOperationCode = result.OperationCode, keyParallelPositionId = result.ParallelPositionId }, result);
        }

        [HttpPut("{keyOperationCode}/{keyParallelPositionId}")]
        [RequirePermission("operation-catalogs", AccessLevel.Admin)]
        [ProducesResponseType(typeof(OperationParallelDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationParallelDto>> Put([FromRoute] string keyOperationCode, [FromRoute] int keyParallelPositionId, [FromBody] OperationParallelDto dto)
        {
            var user = GetCurrentUser();
            // The route keys pick the record and the body supplies its new values; this action
            // does not compare the two.
            var result = await dalrorelRepository.UpdateParallelAsync(keyOperationCode, keyParallelPositionId, dto, user);
            return Ok(result);
        }

        [HttpDelete("{keyOperationCode}/{keyParallelPositionId}")]
        [RequirePermission("operation-catalogs", AccessLevel.Admin)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete([FromRoute] string keyOperationCode, [FromRoute] int keyParallelPositionId)
        {
            var user = GetCurrentUser();
            await dalrorelRepository.DeleteAsync(keyOperationCode, keyParallelPositionId, user);
            // On success the reply is 204 with no content; any failure comes from the awaited
            // repository call.
            return NoContent();
        }
    }
}
