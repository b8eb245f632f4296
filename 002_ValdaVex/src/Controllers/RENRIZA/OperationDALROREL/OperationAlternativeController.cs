/*
 * Exposes HTTP endpoints for the alternative resources of an operation. Each record is addressed
 * by an operation code plus an integer alternative position. Every action hands its work to the
 * injected IOperationDALRORELRepository. The write actions first read the caller's name through
 * GetCurrentUser and pass it along with the data. The class-level attribute requires Consult on
 * "operation-catalogs" for all actions, and Post, Put and Delete add a second attribute asking for
 * Create.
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
    [Route("api/renriza/OperationAlternative")]
    [Tags("Operation Alternative")]
    [RequirePermission("operation-catalogs", AccessLevel.Consult)]
    public class OperationAlternativeController : BaseODataController
    {
        /// <summary>
        /// The repository type is shared with the parallel and tool controllers. This class calls
        /// only its Alternative members and DeleteAsync.
        /// </summary>
        private readonly IOperationDALRORELRepository dalrorelRepository;

        public OperationAlternativeController(IOperationDALRORELRepository dalrorelRepository)
        {
            this.dalrorelRepository = dalrorelRepository;
        }

        /// <summary>
        /// Ok wraps the repository's queryable as it is. Nothing is enumerated in this method, so
        /// the query runs when the response is written.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<OperationAlternativeDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<OperationAlternativeDto>> Get() =>
            Ok(this.dalrorelRepository.GetAlternativeResources());

        /// <summary>
        /// Route segments bind to the parameters by name. For example,
        /// "api/renriza/OperationAlternative/OP10/2" gives keyOperationCode "OP10" and
        /// keyAlternativePositionId 2.
        /// </summary>
        [HttpGet("{keyOperationCode}/{keyAlternativePositionId}")]
        [ProducesResponseType(typeof(OperationAlternativeDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationAlternativeDto>> Get(
            [FromRoute] string keyOperationCode, [FromRoute] int keyAlternativePositionId)
        {
            var item = await this.dalrorelRepository.GetAlternativeAsync(keyOperationCode, keyAlternativePositionId);

            // A missing row becomes the RENRIZANotFound result, tagged "OPERATION_RESOURCE" and
            // carrying both keys, rather than a 200 with a null body.
            if (item is null)
                return RENRIZANotFound("OPERATION_RESOURCE", keyOperationCode, keyAlternativePositionId);

            return Ok(item);
        }

        [HttpPost]
        [RequirePermission("operation-catalogs", AccessLevel.Create)]
        [ProducesResponseType(typeof(OperationAlternativeDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<ActionResult<OperationAlternativeDto>> Post([FromBody] OperationAlternativeDto dto)
        {
            string currentUser = GetCurrentUser();

            // The repository receives the body as sent, and its returned object supplies the keys
            // used below.
            var created = await this.dalrorelRepository.CreateAlternativeAsync(dto, currentUser);

            // The Location header points at the keyed Get action and uses the keys of the created
            // record, not those in the request body. The anonymous property names must match the
            // route parameter names, or link generation fails.
            return CreatedAtAction("Get", new
            {
                keyOperationCode = created.OperationCode,
                keyAlternativePositionId = created.AlternativePositionId,
            }, created);
        }

        /// <summary>
        /// Updating requires the same Create level as Post, on top of the class-wide Consult.
        /// </summary>
        [HttpPut("{keyOperationCode}/{keyAlternativePositionId}")]
        [RequirePermission("operation-catalogs", AccessLevel.Create)]
        [ProducesResponseType(typeof(OperationAlternativeDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationAlternativeDto>> Put(
            [FromRoute] string keyOperationCode, [FromRoute] int keyAlternativePositionId,
            [FromBody] OperationAlternativeDto dto)
        {
            string currentUser = GetCurrentUser();

            var updated = await this.dalrorelRepository.UpdateAlternativeAsync(
                keyOperationCode, keyAlternativePositionId, dto, currentUser);

            // Unlike the keyed Get, there is no null check here. Whatever UpdateAlternativeAsync
            // returns is sent back with 200.
            return Ok(updated);
        }

        [HttpDelete("{keyOperationCode}/{keyAlternativePositionId}")]
        [RequirePermission("operation-catalogs", AccessLevel.Create)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete(
            [FromRoute] string keyOperationCode, [FromRoute] int keyAlternativePositionId)
        {
            string currentUser = GetCurrentUser();

            // Deletion goes through the repository's general DeleteAsync, with the two route keys
            // and the user. Once it returns, the answer is always 204 with no body.
            await this.dalrorelRepository.DeleteAsync(keyOperationCode, keyAlternativePositionId, currentUser);

            return NoContent();
        }
    }
}
