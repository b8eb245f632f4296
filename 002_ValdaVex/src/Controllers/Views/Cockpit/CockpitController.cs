/*
 * Serves the production cockpit's data: status lists, three paged grids (resources, work orders
 * and material requirements), KPI summaries with monthly and weekly trends, and two detail
 * lookups, each through a single call into ICockpitRepository. Permissions are set per action
 * rather than on the class. The status, grid and KPI actions need the cockpit permission at
 * Browser level, while the trend and detail actions accept any one of several named permissions.
 * The grid actions take a GridQuery body, replace a missing one with a default and normalize it
 * before the repository sees it. Every repository call receives CancellationToken.None, and a null
 * result becomes 404 in every action except the two trend endpoints.
 */
using ValdaVex.Controllers;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.Views.Cockpit;

/// <summary>
/// This class has no class-level permission attribute, so each action's own attribute is the only
/// permission check this class declares for it.
/// </summary>
[ApiController]
[Route("api/views/cockpit")]
[Tags("Views")]
public class CockpitController : ControllerBase
{
    /// <summary>
    /// Permission name shared by the attributes below; the two trend actions spell the same name as
    /// a literal string.
    /// </summary>
    private const string Cockpit = "cockpit";
    private readonly ICockpitRepository cockpitService;
    private readonly ILogger<CockpitController> logger;

    public CockpitController(ICockpitRepository cockpitService, ILogger<CockpitController> logger)
    {
        this.cockpitService = cockpitService;
        this.logger = logger;
    }

    /// <summary>
    /// Loads the production statuses.
    /// </summary>
    [HttpGet("production-statuses")]
    [RequirePermission(Cockpit, BeasBusiness.Models.Permission.AccessLevel.Browser)]
    [ProducesResponseType(typeof(ProductionStatusesDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ProductionStatusesDto>> GetProductionStatuses(CancellationToken cancellationToken)
    {
        // Intentionally not bound to the request's token.
        var result = await cockpitService.LoadProductionStatuses(CancellationToken.None);
        // A null result from the repository is the only case mapped to 404; any non-null status
        // set is returned as 200.
        if (result == null)
        {
            return NotFound();
        }
        return Ok(result);
    }

    /// <summary>
    /// Loads the cockpit's resources.
    /// </summary>
    [HttpPost("resources")]
    [RequirePermission(Cockpit, BeasBusiness.Models.Permission.AccessLevel.Browser)]
    [ProducesResponseType(typeof(BeasResults<ResourceDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<BeasResults<ResourceDto>>> GetResources(CancellationToken cancellationToken, [FromBody] GridQuery query)
    {
        // A null body is replaced by a default GridQuery so that Normalize can always be called,
        // and this action hands the repository only the normalized query.
        query ??= new GridQuery();
        query.Normalize();
        // Because CancellationToken.None is passed, aborting the request does not cancel loading
        // the resources.
        var result = await cockpitService.LoadResources(CancellationToken.None, query);
        if (result == null)
        {
            return NotFound();
        }
        return Ok(result);
    }

    /// <summary>
    /// Loads the cockpit's work-order grid.
    /// </summary>
    [HttpPost("workorders")]
    [RequirePermission(Cockpit, BeasBusiness.Models.Permission.AccessLevel.Browser)]
    [ProducesResponseType(typeof(BeasResults<CockpitWorkOrderDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<BeasResults<CockpitWorkOrderDto>>> GetWorkOrders(CancellationToken cancellationToken, [FromBody] GridQuery query)
    {
        // Uses the same null-body replacement and normalization as GetResources, here for the
        // work-order grid.
        query ??= new GridQuery();
        query.Normalize();
        var result = await cockpitService.LoadWorkOrders(CancellationToken.None, query);
        if (result == null)
        {
            return NotFound();
        }
        return Ok(result);
    }

    /// <summary>
    /// Loads the cockpit's material requirements.
    /// </summary>
    [HttpPost("material-requirements")]
    [RequirePermission(Cockpit, BeasBusiness.Models.Permission.AccessLevel.Browser)]
    [ProducesResponseType(typeof(BeasResults<MaterialRequirementsDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<BeasResults<MaterialRequirementsDto>>> GetMaterialRequirements(CancellationToken cancellationToken, [FromBody] GridQuery query)
    {
        // Uses the same null-body replacement and normalization as the other grid actions, here
        // for material requirements.
        query ??= new GridQuery();
        query.Normalize();
        var result = await cockpitService.LoadMaterialRequirements(CancellationToken.None, query);
        if (result == null)
        {
            return NotFound();
        }
        return Ok(result);
    }

    /// <summary>
    /// Loads the cockpit KPIs.
    /// </summary>
    [HttpGet("kpis")]
    [RequirePermission(Cockpit, BeasBusiness.Models.Permission.AccessLevel.Browser)]
    [ProducesResponseType(typeof(CockpitKpisDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<CockpitKpisDto>> GetKpis(CancellationToken cancellationToken)
    {
        // The KPI summary takes no input, and a null result gives 404.
        var result = await cockpitService.LoadCockpitKpis(CancellationToken.None);
        if (result == null)
        {
            return NotFound();
        }
        return Ok(result);
    }

    /// <summary>
    /// Loads the production-efficiency KPI and its monthly trend.
    /// Available with either the cockpit or the home production-efficiency permission.
    /// </summary>
    [HttpGet("kpis/production-efficiency-monthly")]
    [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.Browser, "cockpit", "home.production-efficiency")]
    [ProducesResponseType(typeof(ProductionEfficiencyMonthlyDto), 200)]
    public async Task<ActionResult<ProductionEfficiencyMonthlyDto>> GetProductionEfficiencyMonthly(
        CancellationToken cancellationToken, [FromQuery] int months = 6)
    {
        // The request's token is not forwarded to the DB query.
        var result = await cockpitService.LoadProductionEfficiencyMonthly(months, CancellationToken.None);
        // There is no null check here, so whatever the repository returns goes out through Ok with
        // no 404 path. months defaults to 6 when absent and is passed on as given.
        return Ok(result);
    }

    /// <summary>
    /// Loads the throughput KPI and its weekly trend.
    /// Available with either the cockpit or the home throughput permission.
    /// </summary>
    [HttpGet("kpis/throughput-weekly")]
    [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.Browser, "cockpit", "home.throughput")]
    [ProducesResponseType(typeof(ThroughputWeeklyDto), 200)]
    public async Task<ActionResult<ThroughputWeeklyDto>> GetThroughputWeekly(
        CancellationToken cancellationToken, [FromQuery] int weeks = 6)
    {
        // weeks defaults to 6 and reaches the repository unchecked, so a zero or negative count is
        // left to the repository. Like the monthly endpoint, this action has no 404 branch.
        var result = await cockpitService.LoadThroughputWeekly(weeks, CancellationToken.None);
        return Ok(result);
    }

    /// <summary>
    /// Loads status information for a resource. Returns 404 when no information applies.
    /// </summary>
    [HttpGet("resource-status-info")]
    [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.Browser, Cockpit, "wo-status", "so-to-po")]
    [ProducesResponseType(typeof(ResourceStatusInfo), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ResourceStatusInfo>> GetResourceStatus(
        CancellationToken cancellationToken, [FromQuery] string statusCode, [FromQuery] string resourceId)
    {
        // The request's token is not forwarded to the DB query.
        var result = await cockpitService.LoadResourceStatusInfo(CancellationToken.None, statusCode, resourceId);
        // statusCode and resourceId are forwarded without validation, so empty values reach the
        // repository as they are.
        if (result == null)
        {
            return NotFound();
        }
        return Ok(result);
    }

    /// <summary>
    /// Loads the progression info for a work order operation.
    /// </summary>
    [HttpGet("wo-operation-progression-info")]
    [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.Browser, Cockpit, "wo-status", "so-to-po")]
    [ProducesResponseType(typeof(WOOperationProgressionInfoDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<BeasResults<WOOperationProgressionInfoDto>>> GetWOOperationStatus(
        CancellationToken cancellationToken,
        [FromQuery] int progressionId, [FromQuery] int woId, [FromQuery] int woPosId, [FromQuery] int woOperationId)
    {
        // The request's token is not forwarded to the DB query.
        var result = await cockpitService.LoadWOOperationProgressionInfo(CancellationToken.None, progressionId, woId, woPosId, woOperationId);
        // The four ids are plain int query values. Any id left out of the query string binds as 0
        // and is still passed on with the others.
        if (result == null)
        {
            return NotFound();
        }
        return Ok(result);
    }
}
