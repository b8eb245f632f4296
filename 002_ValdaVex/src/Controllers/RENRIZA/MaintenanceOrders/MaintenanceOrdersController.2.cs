/*
 * Handles maintenance orders identified by a three-part key of maintenance number, plan id and
 * document entry, with a collection query plus key-based read, create, update and delete. The key
 * parts appear in the route in that fixed order, and each action forwards them to the repository
 * in the same order. Writes need Edit on resources in addition to the class-level View. Create and
 * update take the acting user from the UserCode claim.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.MaintenanceOrders
{
    /// <summary>
    /// Maintenance Orders - OData query plus CRUD by composite key.
    /// </summary>
    [Route("api/renriza/MaintenanceOrders")]
    [Tags("Maintenance Orders")]
    [RequirePermission("resources", AccessLevel.View)]
    public class MaintenanceOrdersController : BaseODataController
    {
        private readonly IMaintenanceOrdersRepository maintenanceOrdersService;

        public MaintenanceOrdersController(IMaintenanceOrdersRepository maintenanceOrdersService)
        {
            this.maintenanceOrdersService = maintenanceOrdersService;
        }

        [HttpGet]
        public ActionResult<IQueryable<MaintenanceOrderDto>> Get()
        {
            // The query is deferred and runs when the response is written.
            IQueryable<MaintenanceOrderDto> items = maintenanceOrdersService.Get();
            return Ok(items);
        }

        /// <summary>
        /// The three segments bind by position. For example, /5/PM01/17 gives maintenance number 5,
        /// plan id "PM01" and doc entry 17.
        /// </summary>
        [HttpGet("{keyMaintenanceNumber}/{keyPlanId}/{keyDocEntry}")]
        [ProducesResponseType(typeof(MaintenanceOrderDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MaintenanceOrderDto>> GetByKey([FromRoute] int keyMaintenanceNumber, [FromRoute] string keyPlanId, [FromRoute] int keyDocEntry)
        {
            // A null result means no order matches all three parts together.
            MaintenanceOrderDto? dto = await maintenanceOrdersService.GetByKeyAsync(keyMaintenanceNumber, keyPlanId, keyDocEntry);
            if (dto == null)
            {
                // All three key parts are echoed, so the caller sees the exact combination that
                // was not found.
                return RENRIZANotFound("Maintenance Order", ("MaintenanceNumber", keyMaintenanceNumber), ("PlanId", keyPlanId), ("DocEntry", keyDocEntry));
            }
            return Ok(dto);
        }

        [HttpPost]
        [RequirePermission("resources", AccessLevel.Edit)]
        [ProducesResponseType(typeof(MaintenanceOrderDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<MaintenanceOrderDto>> Post([FromBody] MaintenanceOrderDto dto)
        {
            // The UserCode claim is read directly here. When the claim is missing, the literal
            // "System" is passed as the user instead.
            string user = User.FindFirst("UserCode")?.Value ?? "System";
            MaintenanceOrderDto created = await maintenanceOrdersService.CreateAsync(dto, user);
            // The route value names must equal the parameter names of GetByKey for the link to
            // resolve. The values come from the returned record, so the link reflects what the
            // repository gave back.
            return CreatedAtAction("GetByKey", new { keyMaintenanceNumber = created.MaintenanceNumber, keyPlanId = created.PlanId, keyDocEntry = created.DocEntry }, created);
        }

        [HttpPut("{keyMaintenanceNumber}/{keyPlanId}/{keyDocEntry}")]
        [RequirePermission("resources", AccessLevel.Edit)]
        [ProducesResponseType(typeof(MaintenanceOrderDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MaintenanceOrderDto>> Put([FromRoute] int keyMaintenanceNumber, [FromRoute] string keyPlanId, [FromRoute] int keyDocEntry, [FromBody] MaintenanceOrderDto dto)
        {
            // The user is resolved the same way as in Post, falling back to "System" when the
            // UserCode claim is absent.
            string user = User.FindFirst("UserCode")?.Value ?? "System";
            // All three route key parts, the body and the user go to the repository. The 200 body
            // is the repository's returned record.
            MaintenanceOrderDto updated = await maintenanceOrdersService.UpdateAsync(keyMaintenanceNumber, keyPlanId, keyDocEntry, dto, user);
            return Ok(updated);
        }

        [HttpDelete("{keyMaintenanceNumber}/{keyPlanId}/{keyDocEntry}")]
        [RequirePermission("resources", AccessLevel.Edit)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] int keyMaintenanceNumber, [FromRoute] string keyPlanId, [FromRoute] int keyDocEntry)
        {
            // NoContent is sent only after DeleteAsync finishes without throwing.
            await maintenanceOrdersService.DeleteAsync(keyMaintenanceNumber, keyPlanId, keyDocEntry);
            return NoContent();
        }
    }
}
