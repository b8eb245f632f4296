/*
 * Answers work-order tree queries through three POST endpoints: position statuses for a list of
 * document entries, material statuses for a request object, and a tree search. Each action sends
 * its body and the request's cancellation token to the injected repository. Access requires READ
 * on either work-orders or work-order-tree. Every result is written as a JsonResult with
 * RenrizaJsonOptions.PascalCase, so these responses use those serializer settings rather than the
 * formatter defaults.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrders;

/// <summary>
/// This class is declared in the WorkOrders controller file under the api/renriza/WorkOrders route. It
/// uses ControllerBase, not BaseODataController, so results get no OData query handling.
/// </summary>
[ApiController]
[Route("api/renriza/WorkOrders")]
[Tags("Work Orders")]
[RequirePermissionAny(AccessLevel.READ, "work-orders", "work-order-tree")]
public class WorkOrderTreeController : ControllerBase
{
    /// <summary>
    /// Injected once and shared by all three actions.
    /// </summary>
    private readonly IWorkOrdersRepository workOrdersService;

    public WorkOrderTreeController(IWorkOrdersRepository workOrdersService)
    {
        this.workOrdersService = workOrdersService;
    }

    [HttpPost("tree-position-statuses")]
    [ProducesResponseType(typeof(List<WorkOrderTreePositionStatusDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<WorkOrderTreePositionStatusDto>>> GetTreePositionStatuses([FromBody] List<int> docEntries, CancellationToken cancellationToken = default)
    {
        // MVC binds cancellationToken to the request-aborted token, so a disconnecting client can
        // cancel the repository work.
        var result = await workOrdersService.GetTreePositionStatusesAsync(docEntries, cancellationToken);
        // JsonResult serializes with the options given here. ActionResult<T> accepts it because
        // JsonResult is an ActionResult, and the attribute above only documents the response
        // shape.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("tree-material-statuses")]
    [ProducesResponseType(typeof(List<WorkOrderTreeMaterialStatusDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<WorkOrderTreeMaterialStatusDto>>> GetTreeMaterialStatuses([FromBody] WorkOrderTreeMaterialStatusRequest request, CancellationToken cancellationToken = default)
    {
        // The whole request object from the body goes to the repository, which interprets it,
        // together with the cancellation token.
        var result = await workOrdersService.GetTreeMaterialStatusesAsync(request, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("tree-search")]
    [ProducesResponseType(typeof(WorkOrderTreeSearchResult), StatusCodes.Status200OK)]
    public async Task<ActionResult<WorkOrderTreeSearchResult>> SearchTree([FromBody] WorkOrderTreeSearchRequest request, CancellationToken cancellationToken = default)
    {
        // The search result is wrapped the same way as the other two actions, so its property
        // names follow the same PascalCase settings.
        var result = await workOrdersService.SearchTreeAsync(request, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
