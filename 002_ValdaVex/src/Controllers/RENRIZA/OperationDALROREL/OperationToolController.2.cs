/*
 * Handles tool records attached to operations and maps each HTTP verb onto one call of the shared
 * repository. A record is found by an operation code and an integer tool position id, both taken
 * from the route. The list action returns a query, not a loaded list. The keyed read returns
 * not-found on a null result, and create answers with a link to that keyed read. Actions that
 * change data first get the current user and pass it to the repository with the keys or the body.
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
    /// Single-record actions add "{keyOperationCode}/{keyToolPositionId}" to this prefix, and both
    /// segments are required to reach them.
    /// </summary>
    [Route("api/renriza/OperationTool")]
    [Tags("Operation Tool")]
    [RequirePermission("operation-catalogs", AccessLevel.Read)]
    public class OperationToolController(IOperationDALRORELRepository dalrorelRepository) : BaseODataController
    {
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<OperationToolDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<OperationToolDto>> Get()
        {
            // The repository's query goes out as is, so it is run when the serializer enumerates
            // it.
            return Ok(dalrorelRepository.GetTools());
        }

        [HttpGet("{keyOperationCode}/{keyToolPositionId}")]
        [ProducesResponseType(typeof(OperationToolDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationToolDto>> Get([FromRoute] string keyOperationCode, [FromRoute] int keyToolPositionId)
        {
            var entity = await dalrorelRepository.GetToolAsync(keyOperationCode, keyToolPositionId);
            // Returning the named not-found result here keeps a missing tool from showing up as a
            // 200 with a null body.
            if (entity is null)
                return RENRIZANotFound("Operation Tool", ("OperationCode", keyOperationCode), ("ToolPositionId", keyToolPositionId));
            return Ok(entity);
        }

        [HttpPost]
        [RequirePermission("operation-catalogs", AccessLevel.Admin)]
        [ProducesResponseType(typeof(OperationToolDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<ActionResult<OperationToolDto>> Post([FromBody] OperationToolDto dto)
        {
            var user = GetCurrentUser();
            var result = await dalrorelRepository.CreateToolAsync(dto, user);
            // The route value names mirror the keyed Get's parameters so the link can be built. A
            // created tool with OperationCode "OP10" and ToolPositionId 1 is reported at
            // .../OperationTool/OP10/1.
            return CreatedAtAction(nameof(Get), new { keyOperationCode = result.OperationCode, keyToolPositionId = result.ToolPositionId }, result);
        }

        [HttpPut("{keyOperationCode}/{keyToolPositionId}")]
        [RequirePermission("operation-catalogs", AccessLevel.Admin)]
        [ProducesResponseType(typeof(OperationToolDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationToolDto>> Put([FromRoute] string keyOperationCode, [FromRoute] int keyToolPositionId, [FromBody] OperationToolDto dto)
        {
            var user = GetCurrentUser();
            // The response body is the repository's returned object, not the dto that was sent in.
            var result = await dalrorelRepository.UpdateToolAsync(keyOperationCode, keyToolPositionId, dto, user);
            return Ok(result);
        }

        [HttpDelete("{keyOperationCode}/{keyToolPositionId}")]
        [RequirePermission("operation-catalogs", AccessLevel.Admin)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete([FromRoute] string keyOperationCode, [FromRoute] int keyToolPositionId)
        {
            var user = GetCurrentUser();
            // Only the awaited call decides the outcome; when it completes, the client gets 204
            // with an empty body.
            await dalrorelRepository.DeleteAsync(keyOperationCode, keyToolPositionId, user);
            return NoContent();
        }
    }
}
