/*
 * Provides create, read, update and delete for internal maintenance records keyed by an integer
 * maintenance number, with each action passing straight through to the repository. Reads need the
 * View level of the internal-maintenance permission named on the class, and the three write
 * actions also carry the Edit level. Create and update pass the current user to the repository
 * along with the body. Create answers with a link to the single-record read.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Maintenance.InternalMaintenance;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Maintenance
{
    /// <summary>
    /// Internal Maintenances - standard CRUD.
    /// </summary>
    [Route("api/renriza/InternalMaintenances")]
    [Tags("Internal Maintenances")]
    [RequirePermission("internal-maintenance", AccessLevel.View)]
    public class InternalMaintenancesController : BaseODataController
    {
        private readonly IInternalMaintenancesRepository internalMaintenancesService;

        public InternalMaintenancesController(IInternalMaintenancesRepository internalMaintenancesService)
        {
            this.internalMaintenancesService = internalMaintenancesService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<InternalMaintenanceDto>), 200)]
        public ActionResult<IQueryable<InternalMaintenanceDto>> Get()
        {
            // The query is deferred and executes when the response is serialized.
            IQueryable<InternalMaintenanceDto> items = internalMaintenancesService.Get();
            return Ok(items);
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(InternalMaintenanceDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<InternalMaintenanceDto>> Get([FromRoute] int key)
        {
            // A null result means no record has this number, and it becomes the not-found result
            // below.
            InternalMaintenanceDto? dto = await internalMaintenancesService.GetByKeyAsync(key);
            if (dto == null)
            {
                // The integer key is turned into text for the message, so 42 becomes "42".
                return RENRIZANotFound("Internal Maintenance", ("MaintenanceNumber", key.ToString()));
            }
            return Ok(dto);
        }

        [HttpPost]
        [RequirePermission("internal-maintenance", AccessLevel.Edit)]
        [ProducesResponseType(typeof(InternalMaintenanceDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<InternalMaintenanceDto>> Post([FromBody] InternalMaintenanceDto dto)
        {
            // The user is read before the call so the repository receives the acting user together
            // with the data.
            string user = GetCurrentUser();
            InternalMaintenanceDto created = await internalMaintenancesService.CreateAsync(dto, user);
            // The key comes from the record the repository returned, not from the request body.
            // The anonymous property must be named key so it fills the {key} route parameter of
            // the single-record read.
            return CreatedAtAction("Get", new { key = created.MaintenanceNumber }, created);
        }

        [HttpPut("{key}")]
        [RequirePermission("internal-maintenance", AccessLevel.Edit)]
        [ProducesResponseType(typeof(InternalMaintenanceDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<InternalMaintenanceDto>> Put([FromRoute] int key, [FromBody] InternalMaintenanceDto dto)
        {
            string user = GetCurrentUser();
            // The route key, the body and the user all go to the repository. The 200 body is
            // whatever record the repository hands back.
            InternalMaintenanceDto updated = await internalMaintenancesService.UpdateAsync(key, dto, user);
            return Ok(updated);
        }

        [HttpDelete("{key}")]
        [RequirePermission("internal-maintenance", AccessLevel.Edit)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] int key)
        {
            await internalMaintenancesService.DeleteAsync(key);
            // NoContent is returned only after DeleteAsync completes. An exception from it leaves
            // this action without producing a result here.
            return NoContent();
        }
    }
}
