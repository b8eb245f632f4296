/*
 * Exposes manufacturing operation master data keyed by string Code, forwarding every action to an
 * injected IOperationsRepository. The collection GET returns a queryable, and the keyed GET turns
 * a null result into a not-found response. Create and update pass the current user along with the
 * DTO, while delete passes only the key. The mutating actions carry a Write attribute for
 * OperationCatalogs in addition to the class-level Read one.
 */
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;

namespace ValdaVex.Controllers.RENRIZA.Operations
{
    /// <summary>
    /// Controller for Operation master data (manufacturing operations).
    ///
    /// Auth: read endpoints (GET-by-OData + GET-by-key) require
    /// `AccessLevel.Read` on `operation-catalogs`; mutations require `AccessLevel.Write`.
    /// </summary>
    [Route("api/renriza/Operations")]
    [Tags("Operations")]
    [RequirePermission(AppModules.OperationCatalogs, AccessLevel.Read)]
    public class OperationsController : BaseODataController
    {
        /// <summary>
        /// Assigned only in the constructor and read by all five actions.
        /// </summary>
        private readonly IOperationsRepository operationsService;

        public OperationsController(IOperationsRepository operationsService)
        {
            this.operationsService = operationsService;
        }

        // GET /api/renriza/Operations
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<OperationDto>), 200)]
        public ActionResult<IQueryable<OperationDto>> Get()
        {
            // The queryable is not enumerated here; the query runs as the response is written.
            return Ok(operationsService.Get());
        }

        // GET /api/renriza/Operations/{key}
        [HttpGet("{key}")]
        [ProducesResponseType(typeof(OperationDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<OperationDto>> Get([FromRoute] string key)
        {
            var item = await operationsService.GetByKeyAsync(key);
            // For example, a lookup of code CUT with no match returns RENRIZANotFound("Operation",
            // ("Code", "CUT")).
            if (item == null)
                return RENRIZANotFound("Operation", ("Code", key));
            return Ok(item);
        }

        // POST /api/renriza/Operations
        [HttpPost]
        [RequirePermission(AppModules.OperationCatalogs, AccessLevel.Write)]
        [ProducesResponseType(typeof(OperationDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<OperationDto>> Post([FromBody] OperationDto dto)
        {
            var user = GetCurrentUser();
            var created = await operationsService.CreateAsync(dto, user);
            // The Location header points at the keyed Get through the route value key, filled from
            // the Code on the DTO the repository returned.
            return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
        }

        // PUT /api/renriza/Operations/{key}
        [HttpPut("{key}")]
        [RequirePermission(AppModules.OperationCatalogs, AccessLevel.Write)]
        [ProducesResponseType(typeof(OperationDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<OperationDto>> Put([FromRoute] string key, [FromBody] OperationDto dto)
        {
            var user = GetCurrentUser();
            var updated = await operationsService.UpdateAsync(key, dto, user);
            // The DTO the repository returns is sent back as the 200 body with no further checks
            // here.
            return Ok(updated);
        }

        // DELETE /api/renriza/Operations/{key}
        [HttpDelete("{key}")]
        [RequirePermission(AppModules.OperationCatalogs, AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // No status other than 204 is chosen in this method; no branch here returns the
            // declared 404 or 409.
            await operationsService.DeleteAsync(key);
            return NoContent();
        }
    }
}
