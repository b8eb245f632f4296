/*
 * Exposes HTTP endpoints for operation types, each addressed by a single string key, and forwards
 * every action to the injected IOperationTypesRepository. Permissions are checked against
 * "operation-types": Consult for all actions, plus Create for Post, Put and Delete. The keyed Get
 * and Put both carry the OptimisticConcurrency filter with the same argument, so reading and
 * updating one type are set up together. Post and Delete do not carry it.
 */
using ValdaVex.Controllers;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.OperationTypes
{
    [Route("api/renriza/OperationTypes")]
    [Tags("Operation Types")]
    [RequirePermission("operation-types", AccessLevel.Consult)]
    public class OperationTypesController : BaseODataController
    {
        private readonly IOperationTypesRepository operationTypesService;

        public OperationTypesController(IOperationTypesRepository operationTypesService)
        {
            this.operationTypesService = operationTypesService;
        }

        /// <summary>
        /// The repository's queryable is handed to Ok without being enumerated, so it runs when the
        /// response is written.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<OperationTypeDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<OperationTypeDto>> Get() => Ok(this.operationTypesService.Get());

        /// <summary>
        /// This filter and the one on Put share the same argument, so a change to one should be
        /// matched on the other.
        /// </summary>
        [HttpGet("{key}")]
        [OptimisticConcurrency(
            "BEAS_AGTYP")]
        [ProducesResponseType(typeof(OperationTypeDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationTypeDto>> Get([FromRoute] string key)
        {
            var item = await this.operationTypesService.GetByKeyAsync(key);

            // A null result becomes the RENRIZANotFound result tagged "OPERATION_TYPE" with the
            // key.
            if (item is null)
                return RENRIZANotFound("OPERATION_TYPE", key);

            return Ok(item);
        }

        [HttpPost]
        [RequirePermission("operation-types", AccessLevel.Create)]
        [ProducesResponseType(typeof(OperationTypeDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<OperationTypeDto>> Post([FromBody] OperationTypeDto dto)
        {
            var currentUser = GetCurrentUser();
            var created = await this.operationTypesService.CreateAsync(dto, currentUser);
            // The Location header is built from the Code of the created type. The property name
            // key must match the route parameter of the keyed Get.
            return CreatedAtAction("Get", new { key = created.Code }, created);
        }

        [HttpPut("{key}")]
        [RequirePermission("operation-types", AccessLevel.Create)]
        [OptimisticConcurrency(
            "BEAS_AGTYP")]
        [ProducesResponseType(typeof(OperationTypeDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationTypeDto>> Put([FromRoute] string key, [FromBody] OperationTypeDto dto)
        {
            var currentUser = GetCurrentUser();
            // No null check follows, so whatever UpdateAsync returns is sent back with 200.
            var updated = await this.operationTypesService.UpdateAsync(key, dto, currentUser);
            return Ok(updated);
        }

        [HttpDelete("{key}")]
        [RequirePermission("operation-types", AccessLevel.Create)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // Unlike Post and Put, no current user is read or passed here; only the key reaches
            // the repository.
            await this.operationTypesService.DeleteAsync(key);
            return NoContent();
        }
    }
}
