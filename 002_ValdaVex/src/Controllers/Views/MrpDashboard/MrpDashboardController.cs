/*
 * Serves MRP dashboard data under api/views/mrp-dashboard to callers with read access to
 * mrp-scenarios: a scenario list, a per-scenario summary and a per-item explanation. Each action
 * awaits one repository call and passes the request's cancellation token through. Where a single
 * scenario or item is requested, a null result is mapped to 404.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Views.MrpDashboard;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.MrpDashboard;

[Route("api/views/mrp-dashboard")]
[Tags("MrpDashboard")]
[RequirePermission("mrp-scenarios", AccessLevel.ReadOnly)]
public class MrpDashboardController : BaseViewController
{
    private readonly IMrpDashboardRepository mrpDashboardService;

    public MrpDashboardController(IMrpDashboardRepository mrpDashboardService)
    {
        this.mrpDashboardService = mrpDashboardService;
    }

    [HttpGet("scenarios")]
    [ProducesResponseType(typeof(List<MrpDashboardScenarioDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<MrpDashboardScenarioDto>>> GetScenarios(CancellationToken cancellationToken)
    {
        // Unlike the summary and explanation actions, this one has no 404 branch.
        var result = await mrpDashboardService.GetScenariosAsync(cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Because of the :int constraint, a non-numeric scenarioId does not match this route at all
    /// instead of binding to zero.
    /// </summary>
    [HttpGet("scenarios/{scenarioId:int}/summary")]
    [ProducesResponseType(typeof(MrpDashboardSummaryDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<MrpDashboardSummaryDto>> GetSummary([FromRoute] int scenarioId, CancellationToken cancellationToken)
    {
        var result = await mrpDashboardService.GetSummaryAsync(scenarioId, cancellationToken);
        return result is null ? NotFound() : Ok(result);
    }

    [HttpGet("scenarios/{scenarioId:int}/items/{itemCode}/explanation")]
    [ProducesResponseType(typeof(MrpDashboardExplanationDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<MrpDashboardExplanationDto>> GetExplanation(
        [FromRoute] int scenarioId,
        [FromRoute] string itemCode,
        [FromQuery] string? itemVersion,
        CancellationToken cancellationToken)
    {
        // An omitted itemVersion becomes string.Empty, so the repository always receives a
        // non-null version.
        var result = await mrpDashboardService.GetExplanationAsync(scenarioId, itemCode, itemVersion ?? string.Empty, cancellationToken);
        return result is null ? NotFound() : Ok(result);
    }
}
