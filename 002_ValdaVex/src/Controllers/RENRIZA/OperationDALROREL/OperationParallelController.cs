/*
 * Exposes HTTP endpoints for parallel resources of an operation, each identified by an operation
 * code and an integer parallel position. The controller holds no state of its own beyond the
 * injected IOperationDALRORELRepository. Reads pass straight to that repository, and writes also
 * pass the user name from GetCurrentUser. Every action needs Consult on "operation-catalogs", and
 * the three writing actions also carry a Create requirement.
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
    [Route("api/renriza/OperationParallel")]
    [Tags("Operation Parallel")]
    [RequirePermission("operation-catalogs", AccessLevel.Consult)]
    public class OperationParallelController : BaseODataController
    {
        /// <summary>
        /// This is the same repository abstraction the alternative and tool controllers use. Here
        /// it is reached through its Parallel members and DeleteAsync.
        /// </summary>
        private readonly IOperationDALRORELRepository dalrorelRepository;

        public OperationParallelController(IOperationDALRORELRepository dalrorelRepository)
        {
            this.dalrorelRepository = dalrorelRepository;
        }

        /// <summary>
        /// The queryable from GetParallelResources is returned without being enumerated, so
        /// execution is deferred until the response is serialized.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<OperationParallelDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<OperationParallelDto>> Get() => Ok(this.dalrorelRepository.GetParallelResources());

        /// <summary>
        /// Both route segments are required. For example, ".../OperationParallel/OP10/3" binds
        /// "OP10" and 3, and a request with only the code does not match this action.
        /// </summary>
        [HttpGet("{keyOperationCode}/{keyParallelPositionId}")]
        [ProducesResponseType(typeof(OperationParallelDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationParallelDto>> Get(
            [FromRoute] string keyOperationCode, [FromRoute] int keyParallelPositionId)
        {
            var item = await this.dalrorelRepository.GetParallelAsync(keyOperationCode, keyParallelPositionId);
            // A null item is turned into the RENRIZANotFound result with the tag
            // "OPERATION_RESOURCE" and both keys.
            if (item is null)
                return RENRIZANotFound("OPERATION_RESOURCE", keyOperationCode, keyParallelPositionId);
            return Ok(item);
        }

        [HttpPost]
        [RequirePermission("operation-catalogs", AccessLevel.Create)]
        [ProducesResponseType(typeof(OperationParallelDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<ActionResult<OperationParallelDto>> Post([FromBody] OperationParallelDto dto)
        {
            string currentUser = GetCurrentUser();
            // The created object returned by the repository, not the incoming dto, is what the
            // client gets back.
            var created = await this.dalrorelRepository.CreateParallelAsync(dto, currentUser);
            // CreatedAtAction answers 201 with a Location header for the keyed Get. The property
            // names keyOperationCode and keyParallelPositionId have to equal the route parameters
            // of that action for the URL to be built.
            return CreatedAtAction("Get", new
            {
                keyOperationCode = created.OperationCode, keyParallelPositionId = created.ParallelPositionId,
            }, created);
        }

        /// <summary>
        /// Put and Delete demand Create, the same level as Post. No separate update or delete level
        /// is used.
        /// </summary>
        [HttpPut("{keyOperationCode}/{keyParallelPositionId}")]
        [RequirePermission("operation-catalogs", AccessLevel.Create)]
        [ProducesResponseType(typeof(OperationParallelDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationParallelDto>> Put(
            [FromRoute] string keyOperationCode, [FromRoute] int keyParallelPositionId,
            [FromBody] OperationParallelDto dto)
        {
            string currentUser = GetCurrentUser();
            var updated = await this.dalrorelRepository.UpdateParallelAsync(
                keyOperationCode, keyParallelPositionId, dto, currentUser);
            // No null check happens before Ok, so the result of UpdateParallelAsync is returned
            // unchanged.
            return Ok(updated);
        }

        [HttpDelete("{keyOperationCode}/{keyParallelPositionId}")]
        [RequirePermission("operation-catalogs", AccessLevel.Create)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete(
            [FromRoute] string keyOperationCode, [FromRoute] int keyParallelPositionId)
        {
            string currentUser = GetCurrentUser();
            // The route keys and the user go to the repository's shared DeleteAsync. A completed
            // call always ends in 204.
            await this.dalrorelRepository.DeleteAsync(keyOperationCode, keyParallelPositionId, currentUser);
            return NoContent();
        }
    }
}
