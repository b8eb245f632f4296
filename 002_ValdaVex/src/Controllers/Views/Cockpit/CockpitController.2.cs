using BeasBusiness.Models.Cockpit;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.Cockpit;

/// <summary>
/// Manages resources related to cockpit.
/// </summary>
[ApiController]
[Route("api/views/cockpit")]
[Tags("Views")]
public class CockpitController(
    ICockpitRepository cockpitService,
    ILogger<CockpitController> logger) 
    : ControllerBase
{
    /// <summary>
    /// Retrieves the production status counts of Work Orders.
    /// </summary>
    /// <param name="cancellationToken">Request cancellation token; not forwarded to the repository.</param>
    /// <returns>
    /// Returns HTTP 200 OK with the status counts JSON object, or HTTP 404 Not Found if not available.
    /// </returns>
    /// <remarks>
    /// Example: GET /api/views/cockpit/production-statuses
    /// </remarks>
    [HttpGet("production-statuses")]
    [ProducesResponseType(typeof(ProductionStatusesDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ProductionStatusesDto>> GetProductionStatuses(CancellationToken cancellationToken)
    {
        // The repository is given CancellationToken.None, so the query runs to the end even if the
        // client disconnects; the same holds for every action in this controller.
        var result = await cockpitService.LoadProductionStatuses(CancellationToken.None);
        
        // A null result from the repository maps to 404 rather than to an empty 200.
        if (result is null)
        {
            return NotFound();
        }
        return Ok(result);
    }
    
    /// <summary>
    /// Retrieves resources with cockpit metrics.
    /// </summary>
    /// <param name="cancellationToken">Request cancellation token; not forwarded to the repository.</param>
    /// <param name="query">Grid query with search/filter/sort.</param>
    /// <returns>
    /// Returns HTTP 200 OK with paginated resources, or HTTP 404 Not Found if not available.
    /// </returns>
    [HttpPost("resources")]
    [ProducesResponseType(typeof(BeasResults<ResourceDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasResults<ResourceDto>>> GetResources(CancellationToken cancellationToken, [FromBody] GridQuery query)
    {
        // A missing or null request body is treated as a default query, so the normalisation below
        // never meets a null.
        query ??= new GridQuery();

        // Paging is one-based; zero or negative page numbers are pulled up to the first page.
        query.Page = query.Page < 1 ? 1 : query.Page;
        // A zero or negative page size falls back to 50 rows; there is no upper cap, so a large
        // value is passed through unchanged.
        query.MaxToShow = query.MaxToShow < 1 ? 50 : query.MaxToShow;
        
        var results = await cockpitService.LoadResources(CancellationToken.None, query);
        
        if (results is null)
        {
            return NotFound();
        }
        return Ok(results);
    }

    /// <summary>
    /// Retrieves Work Orders list.
    /// </summary>
    /// <param name="cancellationToken">Request cancellation token; not forwarded to the repository.</param>
    /// <param name="query">Grid query with search/filter/sort.</param>
    [HttpPost("workorders")]
    [ProducesResponseType(typeof(BeasResults<CockpitWorkOrderDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasResults<CockpitWorkOrderDto>>> GetWorkOrders(CancellationToken cancellationToken, [FromBody] GridQuery query)
    {
        // Same query defaults as GetResources: page at least 1, page size 50 when unset or below
        // 1.
        query ??= new GridQuery();

        query.Page = query.Page < 1 ? 1 : query.Page;
        query.MaxToShow = query.MaxToShow < 1 ? 50 : query.MaxToShow;
        
        var results = await cockpitService.LoadWorkOrders(CancellationToken.None, query);
        
        if (results is null)
        {
            return NotFound();
        }
        return Ok(results);
    }

    /// <summary>
    /// Retrieves material requirements across Work Orders.
    /// </summary>
    /// <param name="cancellationToken">Request cancellation token; not forwarded to the repository.</param>
    /// <param name="query">Grid query with search/filter/sort.</param>
    [HttpPost("material-requirements")]
    [ProducesResponseType(typeof(BeasResults<MaterialRequirementsDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasResults<MaterialRequirementsDto>>> GetMaterialRequirements(CancellationToken cancellationToken, [FromBody] GridQuery query)
    {
        // Same query defaults as GetResources: page at least 1, page size 50 when unset or below
        // 1.
        query ??= new GridQuery();

        query.Page = query.Page < 1 ? 1 : query.Page;
        query.MaxToShow = query.MaxToShow < 1 ? 50 : query.MaxToShow;
        
        var results = await cockpitService.LoadMaterialRequirements(CancellationToken.None, query);
        
        if (results is null)
        {
            return NotFound();
        }
        return Ok(results);
    }

    /// <summary>
    /// Retrieves cockpit KPIs.
    /// </summary>
    [HttpGet("kpis")]
    [ProducesResponseType(typeof(CockpitKpisDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<CockpitKpisDto>> GetKpis(CancellationToken cancellationToken)
    {
        var result = await cockpitService.LoadCockpitKpis(CancellationToken.None);
        if (result is null)
        {
            return NotFound();
        }
        return Ok(result);
    }

    /// <summary>
    /// Get production efficiency monthly data points for charts.
    /// </summary>
    [HttpGet("kpis/production-efficiency-monthly")]
    [ProducesResponseType(typeof(ProductionEfficiencyMonthlyDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<ProductionEfficiencyMonthlyDto>> GetProductionEfficiencyMonthly(CancellationToken cancellationToken, [FromQuery] int months = 6)
    {
        // months is passed through unchecked and there is no null check, so a null result is
        // returned as 200 with an empty body.
        var result = await cockpitService.LoadProductionEfficiencyMonthly(months, CancellationToken.None);
        return Ok(result);
    }

    /// <summary>
    /// Get throughput weekly data points for charts.
    /// </summary>
    [HttpGet("kpis/throughput-weekly")]
    [ProducesResponseType(typeof(ThroughputWeeklyDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<ThroughputWeeklyDto>> GetThroughputWeekly(CancellationToken cancellationToken, [FromQuery] int weeks = 6)
    {
        // weeks is passed through unchecked, and a null result is still sent as 200.
        var result = await cockpitService.LoadThroughputWeekly(weeks, CancellationToken.None);
        return Ok(result);
    }

    /// <summary>
    /// Retrieves a detailed status snapshot for a specific resource.
    /// </summary>
    /// <param name="cancellationToken">Request cancellation token; not forwarded to the repository.</param>
    /// <param name="statusCode">Shortname identifying the resource status.</param>
    /// <param name="resourceId">Resource identifier.</param>
    /// <returns>
    /// Returns HTTP 200 OK with the status details, or HTTP 404 Not Found when the resource is unknown.
    /// </returns>
    [HttpGet("resource-status-info")]
    [ProducesResponseType(typeof(ResourceStatusInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ResourceStatusInfo>> GetResourceStatus(CancellationToken cancellationToken,
        [FromQuery] string? statusCode, [FromQuery] string? resourceId)
    {
        // Both parameters are optional and may reach the repository as null; a null result is
        // reported as an unknown resource.
        var result = await cockpitService.LoadResourceStatusInfo(CancellationToken.None, statusCode, resourceId);
        if(result == null)
        {
            return NotFound();
        }

        return Ok(result);
    }

    /// <summary>
    /// Retrieves operation progression state for a given work order operation.
    /// </summary>
    [HttpGet("wo-operation-progression-info")]
    [ProducesResponseType(typeof(WOOperationProgressionInfoDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasResults<WOOperationProgressionInfoDto>>> GetWOOperationStatus(
        CancellationToken cancellationToken,
        [FromQuery] int progressionId,
        [FromQuery] int woId,
        [FromQuery] int woPosId,
        [FromQuery] int woOperationId)
    {
        // The four ids are bound from the query with no range check; any one left out binds as 0.
        var result = await cockpitService.LoadWOOperationProgressionInfo(
            CancellationToken.None, 
            progressionId,
            woId,
            woPosId, 
            woOperationId);

        if (result == null)
        {
            return NotFound();
        }

        return Ok(result);
    }
}
