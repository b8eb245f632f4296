/*
 * Manages operation utility entries addressed by a composite key of operation code and utility
 * position id, forwarding each call to the utility methods of IOperationDALRORELRepository. Reads
 * need OperationCatalogs Read permission. Create, update and delete add a Write attribute, and
 * each of them passes the current user from the base controller to the repository. The keyed GET,
 * PUT and DELETE share the same two-segment route template.
 */
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models.Operation.OperationDALROREL;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;

namespace ValdaVex.Controllers.RENRIZA.OperationDALROREL
{
    [Route("api/renriza/OperationUtility")]
    [Tags("Operation Utility")]
    [RequirePermission(AppModules.OperationCatalogs, AccessLevel.Read)]
    public class OperationUtilityController : BaseODataController
    {
        private readonly IOperationDALRORELRepository dalrorelRepository;

        public OperationUtilityController(IOperationDALRORELRepository dalrorelRepository)
        {
            this.dalrorelRepository = dalrorelRepository;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<OperationUtilityDto>), 200)]
        public ActionResult<IQueryable<OperationUtilityDto>> Get()
        {
            return Ok(dalrorelRepository.GetUtilities());
        }

        /// <summary>
        /// Both segments are required, so a request that carries only the operation code does not
        /// match this template.
        /// </summary>
        [HttpGet("{keyOperationCode}/{keyUtilityPositionId}")]
        [ProducesResponseType(typeof(OperationUtilityDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<OperationUtilityDto>> Get([FromRoute] string keyOperationCode, [FromRoute] int keyUtilityPositionId)
        {
            var item = await dalrorelRepository.GetUtilityAsync(keyOperationCode, keyUtilityPositionId);
            // The not-found details carry both parts of the key, for example ("OperationCode",
            // "OP10") and ("UtilityPositionId", 3); the position id is passed as an int, not
            // converted to text.
            if (item == null) return RENRIZANotFound("Operation Utility", ("OperationCode", keyOperationCode), ("UtilityPositionId", keyUtilityPositionId));
            return Ok(item);
        }

        [HttpPost]
        [RequirePermission(AppModules.OperationCatalogs, AccessLevel.Write)]
        [ProducesResponseType(typeof(OperationUtilityDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        public async Task<ActionResult<OperationUtilityDto>> Post([FromBody] OperationUtilityDto dto)
        {
            var user = GetCurrentUser();
            var created = await dalrorelRepository.CreateUtilityAsync(dto, user);
            // The anonymous object's property names must equal the keyed Get's parameter names,
            // keyOperationCode and keyUtilityPositionId, or the Location link cannot be generated;
            // both values come from the created DTO.
            return CreatedAtAction(nameof(Get), new { keyOperationCode = created.OperationCode, keyUtilityPositionId = created.UtilityPositionId }, created);
        }

        [HttpPut("{keyOperationCode}/{keyUtilityPositionId}")]
        [RequirePermission(AppModules.OperationCatalogs, AccessLevel.Write)]
        [ProducesResponseType(typeof(OperationUtilityDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<OperationUtilityDto>> Put([FromRoute] string keyOperationCode, [FromRoute] int keyUtilityPositionId, [FromBody] OperationUtilityDto dto)
        {
            var user = GetCurrentUser();
            // The two route key parts and the body DTO are passed separately and are not compared
            // in this method.
            var updated = await dalrorelRepository.UpdateUtilityAsync(keyOperationCode, keyUtilityPositionId, dto, user);
            return Ok(updated);
        }

        [HttpDelete("{keyOperationCode}/{keyUtilityPositionId}")]
        [RequirePermission(AppModules.OperationCatalogs, AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string keyOperationCode, [FromRoute] int keyUtilityPositionId)
        {
            var user = GetCurrentUser();
            // Unlike the keyed deletes in the Milestones and Operations controllers, this one
            // hands the current user to the repository.
            await dalrorelRepository.DeleteAsync(keyOperationCode, keyUtilityPositionId, user);
            return NoContent();
        }
    }
}
