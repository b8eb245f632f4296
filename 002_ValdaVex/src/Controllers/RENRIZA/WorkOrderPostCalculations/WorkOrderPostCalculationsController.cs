/*
 * Starts a post-calculation run for work orders. The request body, the caller's user code and the
 * cancellation token go to the repository's RecalculateAsync. The run result is returned as
 * PascalCase JSON. The Create level on work-order-positions is required for the whole controller,
 * so no action here is available with Read access only.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderPostCalculations;

[ApiController]
[Route("api/renriza/WorkOrderPostCalculations")]
[Tags("Work Order Positions")]
[RequirePermission("work-order-positions", BeasBusiness.Models.Permission.AccessLevel.Create)]
public class WorkOrderPostCalculationsController : ControllerBase
{
    private readonly IWorkOrderPostCalculationsRepository workOrderPostCalculationsService;

    public WorkOrderPostCalculationsController(IWorkOrderPostCalculationsRepository workOrderPostCalculationsService)
    {
        this.workOrderPostCalculationsService = workOrderPostCalculationsService;
    }

    [HttpPost]
    [ProducesResponseType(typeof(BeasBusiness.Models.ProductCostingAnalysis.WorkOrderPostCalculationRunDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> Recalculate(
        [FromBody] BeasBusiness.Models.ProductCostingAnalysis.WorkOrderPostCalculationRequestDto request,
        CancellationToken cancellationToken = default)
    {
        // The UserCode claim is read straight from the principal. When it is absent, "System" is
        // passed instead, so the call does not fail for a missing claim.
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        // The request's cancellation token is passed through, so an aborted request can stop the
        // recalculation if the repository honours it.
        var result = await workOrderPostCalculationsService.RecalculateAsync(request, userCode, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
