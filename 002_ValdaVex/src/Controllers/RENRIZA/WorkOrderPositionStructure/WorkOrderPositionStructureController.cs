/*
 * Lets a caller ask whether a work order position's structure can be refreshed and then run the
 * refresh, both addressed by document entry and line number. The check is a GET at the class's
 * read-only level. The refresh is a POST that also needs Standard access and passes the current
 * user's name. Both actions hand the request's cancellation token to the injected repository and
 * write its result with the PascalCase options.
 */
using System.Net.Mime;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderPositionStructure;

/// <summary>
/// Refresh check and refresh of a work order position's structure.
/// </summary>
[Route("api/renriza/WorkOrderPositionStructure")]
[Tags("Work Order Position Structure")]
[RequirePermission("work-order-positions", AccessLevel.ReadOnly)]
public class WorkOrderPositionStructureController : BaseODataController
{
    private readonly IWorkOrderPositionStructureRepository workOrderPositionStructureService;

    public WorkOrderPositionStructureController(IWorkOrderPositionStructureRepository workOrderPositionStructureService)
    {
        this.workOrderPositionStructureService = workOrderPositionStructureService;
    }

    [HttpGet("{keyDocEntry}/{keyLineNumber}/refresh-check")]
    [ProducesResponseType(typeof(WorkOrderPositionRefreshCheckDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderPositionRefreshCheckDto>> CanRefresh([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, CancellationToken cancellationToken = default)
    {
        // This action only reports the repository's answer. The refresh action below does not call
        // it, so a client gets the check only by requesting it separately.
        var result = await workOrderPositionStructureService.CanRefreshAsync(keyDocEntry, keyLineNumber, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("{keyDocEntry}/{keyLineNumber}/refresh")]
    [RequirePermission("work-order-positions", AccessLevel.Standard)]
    [ProducesResponseType(typeof(WorkOrderPositionRefreshResultDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<WorkOrderPositionRefreshResultDto>> Refresh([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, CancellationToken cancellationToken = default)
    {
        // GetCurrentUser is called inline, and its result is passed with the keys so the
        // repository receives the name of whoever triggered the refresh.
        var result = await workOrderPositionStructureService.RefreshAsync(keyDocEntry, keyLineNumber, GetCurrentUser(), cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
