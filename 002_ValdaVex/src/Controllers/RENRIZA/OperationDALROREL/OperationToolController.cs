/*
 * Exposes HTTP endpoints for the tools assigned to an operation, each keyed by an operation code
 * and an integer tool position. All actions delegate to the injected IOperationDALRORELRepository.
 * Writing actions first look up the current user and pass it with the payload. Access needs
 * Consult on "operation-catalogs" for every action, and Create as well for Post, Put and Delete.
 */
using ValdaVex.Controllers;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Operation.OperationDALROREL;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.OperationDALROREL
{
    [Route("api/renriza/OperationTool")]
    [Tags("Operation Tool")]
    [RequirePermission("operation-catalogs", AccessLevel.Consult)]
    public class OperationToolController : BaseODataController
    {
        /// <summary>
        /// The repository is shared with the alternative and parallel controllers. This class uses
        /// its Tool members and DeleteAsync.
        /// </summary>
        private readonly IOperationDALRORELRepository dalrorelRepository;

        public OperationToolController(IOperationDALRORELRepository dalrorelRepository)
        {
            this.dalrorelRepository = dalrorelRepository;
        }

        /// <summary>
        /// Ok receives the queryable itself, so the query is not run in this method but when the
        /// response body is written.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<OperationToolDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<OperationToolDto>> Get() => Ok(this.dalrorelRepository.GetTools());

        /// <summary>
        /// The two route segments map to the parameters by name. For example,
        /// ".../OperationTool/OP10/1" gives "OP10" and tool position 1.
        /// </summary>
        [HttpGet("{keyOperationCode}/{keyToolPositionId}")]
        [ProducesResponseType(typeof(OperationToolDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationToolDto>> Get(
            [FromRoute] string keyOperationCode, [FromRoute] int keyToolPositionId)
        {
            var item = await this.dalrorelRepository.GetToolAsync(keyOperationCode, keyToolPositionId);
            // A missing tool yields the RENRIZANotFound result tagged "OPERATION_RESOURCE" with
            // both keys, instead of an empty 200.
            if (item is null)
                return RENRIZANotFound("OPERATION_RESOURCE", keyOperationCode, keyToolPositionId);
            return Ok(item);
        }

        [HttpPost]
        [RequirePermission("operation-catalogs", AccessLevel.Create)]
        [ProducesResponseType(typeof(OperationToolDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<ActionResult<OperationToolDto>> Post([FromBody] OperationToolDto dto)
        {
            string currentUser = GetCurrentUser();
            // The keys for the Location header are read from this returned record, not from the
            // dto the client sent.
            var created = await this.dalrorelRepository.CreateToolAsync(dto, currentUser);
            // The anonymous object's property names must match the keyed Get's route parameters,
            // or the 201 response cannot build its Location URL.
            return CreatedAtAction("Get", new
            {
                keyOperationCode = created.OperationCode, keyToolPositionId = created.ToolPositionId,
            }, created);
        }

        /// <summary>
        /// Changing a tool requires the Create level, like adding one.
        /// </summary>
        [HttpPut("{keyOperationCode}/{keyToolPositionId}")]
        [RequirePermission("operation-catalogs", AccessLevel.Create)]
        [ProducesResponseType(typeof(OperationToolDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationToolDto>> Put(
            [FromRoute] string keyOperationCode, [FromRoute] int keyToolPositionId,
            [FromBody] OperationToolDto dto)
        {
            string currentUser = GetCurrentUser();
            var updated = await this.dalrorelRepository.UpdateToolAsync(
                keyOperationCode, keyToolPositionId, dto, currentUser);
            // There is no null check here; UpdateToolAsync's result is returned with 200 as it
            // comes.
            return Ok(updated);
        }

        [HttpDelete("{keyOperationCode}/{keyToolPositionId}")]
        [RequirePermission("operation-catalogs", AccessLevel.Create)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete(
            [FromRoute] string keyOperationCode, [FromRoute] int keyToolPositionId)
        {
            string currentUser = GetCurrentUser();
            // The route keys and the user go to the repository's shared DeleteAsync. A completed
            // call always gives 204 with no body.
            await this.dalrorelRepository.DeleteAsync(keyOperationCode, keyToolPositionId, currentUser);
            return NoContent();
        }
    }
}
