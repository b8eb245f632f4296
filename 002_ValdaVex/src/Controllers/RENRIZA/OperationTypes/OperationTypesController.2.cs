/*
 * Serves operation type records over HTTP, each found by a single string code in the route. The
 * actions pass straight through to the injected repository, which does the fetching, creating,
 * updating and deleting. A null from the keyed lookup becomes a not-found reply, and a create
 * answers with a link built from the stored record's code.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Routing;
using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.OperationTypes
{
    /// <summary>
    /// Reads need Read on operation-types, and each write action adds an Admin requirement on that
    /// same permission key.
    /// </summary>
    [Route("api/renriza/OperationTypes")]
    [Tags("Operation Types")]
    [RequirePermission("operation-types", AccessLevel.Read)]
    public class OperationTypesController(IOperationTypesRepository operationTypesService) : BaseODataController
    {
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<OperationTypeDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<OperationTypeDto>> Get()
        {
            // The repository's query is wrapped in Ok without being run, so rows are read while
            // the reply is serialized.
            return Ok(operationTypesService.Get());
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(OperationTypeDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationTypeDto>> Get([FromRoute] string key)
        {
            var entity = await operationTypesService.GetByKeyAsync(key);
            // The not-found reply names the entity and the code that was asked for.
            if (entity is null)
                return RENRIZANotFound("Operation Type", ("Code", key));
            return Ok(entity);
        }

        [HttpPost]
        [RequirePermission("operation-types", AccessLevel.Admin)]
        [ProducesResponseType(typeof(OperationTypeDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<OperationTypeDto>> Post([FromBody] OperationTypeDto dto)
        {
            var user = GetCurrentUser();
            var result = await operationTypesService.CreateAsync(dto, user);
            // The value named key matches the route parameter of the keyed Get, so a stored Code
            // of "MILL" gives a Location ending in /OperationTypes/MILL.
            return CreatedAtAction(nameof(Get), new { key = result.Code }, result);
        }

        [HttpPut("{key}")]
        [RequirePermission("operation-types", AccessLevel.Admin)]
        [ProducesResponseType(typeof(OperationTypeDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<OperationTypeDto>> Put([FromRoute] string key, [FromBody] OperationTypeDto dto)
        {
            var user = GetCurrentUser();
            // The route key picks the record and the body holds its new values; the reply is
            // whatever the repository returns, with 200.
            var result = await operationTypesService.UpdateAsync(key, dto, user);
            return Ok(result);
        }

        [HttpDelete("{key}")]
        [RequirePermission("operation-types", AccessLevel.Admin)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // Only the route key is passed to the repository; if the call completes, the reply is
            // 204 with no body.
            await operationTypesService.DeleteAsync(key);
            return NoContent();
        }
    }
}
