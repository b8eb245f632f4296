using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Views.MrpResourceUtilization;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.MrpResourceUtilizations;

/// <summary>
/// Every action requires read-only access to mrp-scenarios; both endpoints take scenarioId from the
/// query string, so a missing value binds to 0 rather than failing.
/// </summary>
[Route("api/renriza/MrpResourceUtilizations")]
[Tags("MRP Resource Utilization")]
[RequirePermission("mrp-scenarios", AccessLevel.ReadOnly)]
public class MrpResourceUtilizationsController : BaseODataController
{
    private readonly IMrpResourceUtilizationsRepository mrpResourceUtilizationsService;

    public MrpResourceUtilizationsController(
        IMrpResourceUtilizationsRepository mrpResourceUtilizationsService)
    {
        this.mrpResourceUtilizationsService = mrpResourceUtilizationsService;
    }

    /// <summary>
    /// Work-center x time-bucket utilization aggregated from MrpResourceStep.
    /// Buckets follow the downtime calendar (downtime days fold into the next
    /// working day); capacity is derived from the calendar occurrences chain,
    /// not hardcoded. <c>scenarioId</c> is required.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<MrpResourceUtilizationDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<IQueryable<MrpResourceUtilizationDto>>> Get(
        [FromQuery] int scenarioId,
        CancellationToken cancellationToken = default)
    {
        var utilizations = await mrpResourceUtilizationsService.GetAsync(scenarioId, cancellationToken);
        // Materialized results are wrapped as IQueryable so the OData base can apply query options
        // in memory after the repository call.
        return Ok(utilizations.AsQueryable());
    }

    /// <summary>
    /// Per calendar-date utilization drill-down for one work center over
    /// [from, to] (date-only bounds, inclusive). Backing data for the
    /// custom-bucket (anyPeriod) capacity computation. Returned as raw PascalCase
    /// so the client's case-sensitive Rules extractor matches the DTO property
    /// names exactly — mirrors the MRP explanation endpoint.
    /// </summary>
    [HttpGet("days")]
    [ProducesResponseType(typeof(IReadOnlyList<MrpResourceUtilizationDayDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<IReadOnlyList<MrpResourceUtilizationDayDto>>> GetDays(
        [FromQuery] int scenarioId,
        [FromQuery] string? resourceCode,
        [FromQuery] DateTime from,
        [FromQuery] DateTime to,
        CancellationToken cancellationToken = default)
    {
        // A missing resourceCode is passed as an empty string, so the repository never receives
        // null; from and to are forwarded unchanged.
        var days = await mrpResourceUtilizationsService.GetDaysAsync(
            scenarioId, resourceCode ?? string.Empty, from, to, cancellationToken);

        // Serializing through JsonResult bypasses the default camelCase output so property names
        // keep their DTO casing.
        return new JsonResult(days, RenrizaJsonOptions.PascalCase);
    }
}
