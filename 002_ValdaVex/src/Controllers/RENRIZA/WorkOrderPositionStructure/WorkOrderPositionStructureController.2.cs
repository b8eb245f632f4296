/*
 * Exposes two HTTP endpoints for the structure of one work order position, which the route
 * addresses by document entry and line number. One is a read-level check of whether the position
 * can be refreshed, and the other is a write-level refresh. Both pass the route keys and
 * cancellation token straight to the injected repository. Both return the repository's result
 * serialized with the PascalCase JSON options.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderPositionStructure;

/// <summary>
/// Reading needs Read on work-order-positions, while the refresh action carries its own Write
/// requirement.
/// </summary>
[Route("api/renriza/WorkOrderPositionStructure")]
[Tags("Work Order Position Structure")]
[RequirePermission("work-order-positions", AccessLevel.Read)]
public class WorkOrderPositionStructureController : BaseODataController
{
    private readonly IWorkOrderPositionStructureRepository workOrderPositionStructureService;

    public WorkOrderPositionStructureController(
        IWorkOrderPositionStructureRepository workOrderPositionStructureService)
    {
        this.workOrderPositionStructureService = workOrderPositionStructureService;
    }

    [HttpGet("{keyDocEntry}/{keyLineNumber}/refresh-check")]
    [ProducesResponseType(typeof(WorkOrderPositionRefreshCheckDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderPositionRefreshCheckDto>> CanRefresh(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionStructureService.CanRefreshAsync(
            keyDocEntry,
            keyLineNumber,
            cancellationToken);
        // A JsonResult with explicit options fixes property casing to PascalCase, whatever the
        // app's default serializer settings are.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// This is the Write-level counterpart of refresh-check and uses the same two route keys.
    /// </summary>
    [HttpPost("{keyDocEntry}/{keyLineNumber}/refresh")]
    [RequirePermission("work-order-positions", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderPositionRefreshResultDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<WorkOrderPositionRefreshResultDto>> Refresh(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionStructureService.RefreshAsync(
            keyDocEntry,
            keyLineNumber,
            cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
