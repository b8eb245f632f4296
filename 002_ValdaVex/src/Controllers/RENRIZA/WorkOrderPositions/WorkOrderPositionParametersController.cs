/*
 * Provides read, create, update and delete for work order position parameters. Each parameter is
 * identified by a composite key of document entry, line number and parameter name. Both reads
 * build on the repository's Get() queryable, while writes go through its async methods. Create and
 * update pass the caller's code from GetCurrentUser along. Reading needs the Read level, and every
 * write action also requires Create.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderPositions
{
    [Route("api/renriza/WorkOrderPositionParameters")]
    [Tags("Work Order Position Parameters")]
    [RequirePermission("work-order-positions", BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class WorkOrderPositionParametersController : BaseODataController
    {
        private readonly IWorkOrderPositionParametersRepository workOrderPositionParametersService;

        public WorkOrderPositionParametersController(IWorkOrderPositionParametersRepository workOrderPositionParametersService)
        {
            this.workOrderPositionParametersService = workOrderPositionParametersService;
        }


        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<WorkOrderPositionParameterDto>), StatusCodes.Status200OK)]
        public  ActionResult<IQueryable<WorkOrderPositionParameterDto>> Get()
        {
         
            // The repository's queryable is returned without being enumerated here, so the query
            // runs only when the response is produced.
            return this.Ok(workOrderPositionParametersService.Get());
        }

        [HttpGet("{keyDocEntry}/{keyLineNumber}/{keyParameter}")]
        [ProducesResponseType(typeof(WorkOrderPositionParameterDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public ActionResult<WorkOrderPositionParameterDto> Get([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] string keyParameter)
        {
            // AsNoTracking keeps the loaded row out of change tracking since it is only read.
            // FirstOrDefault yields null when no row matches all three key parts.
            var item = workOrderPositionParametersService.Get()
                .AsNoTracking()
                .FirstOrDefault(x => x.DocEntry == keyDocEntry && x.LineNumber == keyLineNumber && x.Parameter == keyParameter);

            if (item == null)
            {
                // RENRIZANotFound receives the full composite key so the 404 can name exactly which
                // parameter was missing.
                return RENRIZANotFound("WORK_ORDER_POSITION_PARAMETER", keyDocEntry, keyLineNumber, keyParameter);
            }

            return this.Ok(item);
        }

        [HttpPost]
        [RequirePermission("work-order-positions", BeasBusiness.Models.Permission.AccessLevel.Create)]
        [ProducesResponseType(typeof(WorkOrderPositionParameterDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<WorkOrderPositionParameterDto>> Post([FromBody] WorkOrderPositionParameterDto dto)
        {
            var userCode = GetCurrentUser();
            var created = await workOrderPositionParametersService.CreateAsync(dto, userCode);
            // Two actions are named Get; the three key route values match the keyed overload's
            // route. The values come from the created result rather than the posted dto, so the
            // Location header points at what the repository actually stored.
            return CreatedAtAction(nameof(Get), new { keyDocEntry = created.DocEntry, keyLineNumber = created.LineNumber, keyParameter = created.Parameter }, created);
        }

        [HttpPut("{keyDocEntry}/{keyLineNumber}/{keyParameter}")]
        [RequirePermission("work-order-positions", BeasBusiness.Models.Permission.AccessLevel.Create)]
        [ProducesResponseType(typeof(WorkOrderPositionParameterDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<WorkOrderPositionParameterDto>> Put([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] string keyParameter, [FromBody] WorkOrderPositionParameterDto dto)
        {
            var userCode = GetCurrentUser();
            // The route key selects the row and the body carries the new values. Unlike the single
            // GET, nothing here checks that the row exists; that is left to UpdateAsync.
            var updated = await workOrderPositionParametersService.UpdateAsync(keyDocEntry, keyLineNumber, keyParameter, dto, userCode);
            return Ok(updated);
        }

        [HttpDelete("{keyDocEntry}/{keyLineNumber}/{keyParameter}")]
        [RequirePermission("work-order-positions", BeasBusiness.Models.Permission.AccessLevel.Create)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] string keyParameter)
        {
            // Success returns an empty 204. A missing key is left to DeleteAsync, as the declared
            // 404 shows.
            await workOrderPositionParametersService.DeleteAsync(keyDocEntry, keyLineNumber, keyParameter);
            return NoContent();
        }
    }
}
