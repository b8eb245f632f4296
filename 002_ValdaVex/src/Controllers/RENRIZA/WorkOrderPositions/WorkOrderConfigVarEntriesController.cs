/*
 * Exposes the variable entries of one work order position over HTTP. A GET reads the entries for a
 * document entry and line number, and a PUT replaces the whole set for that position. Both actions
 * hand the work to the injected repository and write its result with the PascalCase JSON options.
 * Reading needs the Read level on work-order-positions, and the PUT also demands Create.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Routing;
using Microsoft.OData.UriParser;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderPositions
{
    [Route("api/renriza/WorkOrderConfigVarEntries")]
    [Tags("Work Order Position Variables")]
    [RequirePermission("work-order-positions", BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class WorkOrderConfigVarEntriesController : BaseODataController
    {
        private readonly IWorkOrderConfigVarEntriesRepository workOrderConfigVarEntriesService;

        public WorkOrderConfigVarEntriesController(IWorkOrderConfigVarEntriesRepository workOrderConfigVarEntriesService)
        {
            this.workOrderConfigVarEntriesService = workOrderConfigVarEntriesService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(List<WorkOrderConfigVarEntryDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult> Get([FromQuery] int docEntry, [FromQuery] int lineNumber, CancellationToken ct)
        {
            var rows = await workOrderConfigVarEntriesService.GetByPositionAsync(docEntry, lineNumber, ct);
            // Building a JsonResult with explicit options sends the rows with those options rather
            // than through the app's usual output formatting, so property names keep PascalCase.
            return new JsonResult(rows, RenrizaJsonOptions.PascalCase);
        }

        [HttpPut("{docEntry}/{lineNumber}")]
        [RequirePermission("work-order-positions", BeasBusiness.Models.Permission.AccessLevel.Create)]
        [ProducesResponseType(typeof(List<WorkOrderConfigVarEntryDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Put([FromRoute] int docEntry, [FromRoute] int lineNumber, [FromBody] List<WorkOrderConfigVarEntryDto> rows, CancellationToken ct)
        {
            // The whole posted list goes to the repository in one call. The response carries the
            // repository's returned rows, not the posted ones, so the client sees what
            // ReplaceAsync produced.
            var result = await workOrderConfigVarEntriesService.ReplaceAsync(docEntry, lineNumber, rows, ct);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
