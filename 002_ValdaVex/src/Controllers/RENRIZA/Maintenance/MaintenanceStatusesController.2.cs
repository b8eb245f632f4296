/*
 * Offers create, read, update and delete for maintenance statuses identified by a string status
 * id, forwarding each request to the repository. The class-level attribute asks for View on
 * maintenance-statuses, and every write action adds an Edit requirement for the same name. Created
 * and updated records are returned exactly as the repository gives them back. A create answers
 * with a link to the single-status read.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Maintenance.MaintenanceStatus;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Maintenance
{
    /// <summary>
    /// Maintenance Statuses - standard CRUD.
    /// </summary>
    [Route("api/renriza/MaintenanceStatuses")]
    [Tags("Maintenance Statuses")]
    [RequirePermission("maintenance-statuses", AccessLevel.View)]
    public class MaintenanceStatusesController : BaseODataController
    {
        private readonly IMaintenanceStatusesRepository maintenanceStatusesService;

        public MaintenanceStatusesController(IMaintenanceStatusesRepository maintenanceStatusesService)
        {
            this.maintenanceStatusesService = maintenanceStatusesService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<MaintenanceStatusDto>), 200)]
        public ActionResult<IQueryable<MaintenanceStatusDto>> Get()
        {
            // The query is returned unexecuted, and its rows are read when the response is
            // written.
            IQueryable<MaintenanceStatusDto> items = maintenanceStatusesService.Get();
            return Ok(items);
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(MaintenanceStatusDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MaintenanceStatusDto>> Get([FromRoute] string key)
        {
            // The string key is passed through as received from the route. A null result becomes
            // the not-found response.
            MaintenanceStatusDto? dto = await maintenanceStatusesService.GetByKeyAsync(key);
            if (dto == null)
            {
                return RENRIZANotFound("Maintenance Status", ("StatusId", key));
            }
            return Ok(dto);
        }

        [HttpPost]
        [RequirePermission("maintenance-statuses", AccessLevel.Edit)]
        [ProducesResponseType(typeof(MaintenanceStatusDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        public async Task<ActionResult<MaintenanceStatusDto>> Post([FromBody] MaintenanceStatusDto dto)
        {
            string user = GetCurrentUser();
            MaintenanceStatusDto created = await maintenanceStatusesService.CreateAsync(dto, user);
            // The route value is named key so it fills {key} on the single-status read. It uses
            // the StatusId from the record the repository returned.
            return CreatedAtAction("Get", new { key = created.StatusId }, created);
        }

        [HttpPut("{key}")]
        [RequirePermission("maintenance-statuses", AccessLevel.Edit)]
        [ProducesResponseType(typeof(MaintenanceStatusDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MaintenanceStatusDto>> Put([FromRoute] string key, [FromBody] MaintenanceStatusDto dto)
        {
            string user = GetCurrentUser();
            // The route key, the current user and the body travel together to the repository.
            MaintenanceStatusDto updated = await maintenanceStatusesService.UpdateAsync(key, dto, user);
            return Ok(updated);
        }

        [HttpDelete("{key}")]
        [RequirePermission("maintenance-statuses", AccessLevel.Edit)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // NoContent follows only when DeleteAsync completes without throwing. Otherwise the
            // exception leaves the action.
            await maintenanceStatusesService.DeleteAsync(key);
            return NoContent();
        }
    }
}
