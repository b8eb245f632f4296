/*
 * Serves read-only views of one scheduling scenario over HTTP: its dashboard figures, its
 * candidate orders and its gantt data, each keyed by the scenarioId route segment. Callers need
 * read access to the "aps" permission. Each action passes its arguments straight to one of two
 * repositories and treats a null result as an unknown scenario. In that case it throws
 * EntityNotFoundException with the same "APS_SCENARIO" key, so all three endpoints report a
 * missing scenario the same way.
 */
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Views.Aps;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.Aps;

[Route("api/views/aps")]
[Tags("APS")]
[ValdaVex.Infrastructure.Authorization.RequirePermission("aps", AccessLevel.Read)]
public class ApsController : BaseViewController
{
    /// <summary>
    /// Serves orders and gantt data; the dashboard comes from the separate repository below.
    /// </summary>
    private readonly IApsRepository apsService;
    private readonly IApsDashboardRepository apsDashboardService;

    public ApsController(IApsRepository apsService, IApsDashboardRepository apsDashboardService)
    {
        this.apsService = apsService;
        this.apsDashboardService = apsDashboardService;
    }

    /// <summary>
    /// Dashboard KPIs for one scheduling scenario. 404 when the scenario is unknown.
    /// </summary>
    [HttpGet("scenarios/{scenarioId}/dashboard")]
    [ProducesResponseType(typeof(ApsDashboardDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ApsDashboardDto>> GetDashboard(
        [FromRoute] string scenarioId,
        [FromQuery] int? mrpScenarioId,
        CancellationToken cancellationToken)
    {
        // mrpScenarioId is optional and passed through unchanged, so an omitted query value
        // arrives as null.
        var result = await apsDashboardService.GetDashboardAsync(scenarioId, mrpScenarioId, cancellationToken);

        // Null, not an empty object, signals that the scenario does not exist, and this exception
        // is what backs the declared 404.
        if (result is null)
        {
            throw new EntityNotFoundException("APS_SCENARIO", scenarioId);
        }

        return Ok(result);
    }

    /// <summary>
    /// Candidate orders for a scenario. 404 mirrors `/gantt` when the scenario is unknown.
    /// </summary>
    [HttpGet("scenarios/{scenarioId}/orders")]
    [ProducesResponseType(typeof(List<ApsOrderDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<List<ApsOrderDto>>> GetOrders(
        [FromRoute] string scenarioId,
        CancellationToken cancellationToken)
    {
        var result = await apsService.GetOrdersAsync(scenarioId, cancellationToken);

        // An empty list is a valid 200 answer for a scenario with no orders; only null means the
        // scenario is missing.
        if (result is null)
        {
            throw new EntityNotFoundException("APS_SCENARIO", scenarioId);
        }

        return Ok(result);
    }

    /// <summary>
    /// Orders of a scenario with their gantt blocks, optionally limited to the given document entries.
    /// </summary>
    [HttpGet("scenarios/{scenarioId}/gantt")]
    [ProducesResponseType(typeof(ApsGanttDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ApsGanttDto>> GetGantt(
        [FromRoute] string scenarioId,
        [FromQuery] List<int> docEntries,
        CancellationToken cancellationToken)
    {
        // docEntries binds from repeated query keys, so ?docEntries=5&docEntries=9 gives [5, 9],
        // and with none given it binds as an empty list.
        var result = await apsService.GetGanttAsync(scenarioId, docEntries, cancellationToken);

        if (result is null)
        {
            throw new EntityNotFoundException("APS_SCENARIO", scenarioId);
        }

        return Ok(result);
    }
}
