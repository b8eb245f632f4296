using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using Permission = BeasBusiness.Models.Permission;
using BeasBusiness.Models.Views.ActiveWorkOrderTime;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ActiveWorkOrderTimes;

/// <summary>
/// Manages active work order times.
/// </summary>
[Tags("Active Work Order Times")]
[RequirePermission(Permission.Scope.ActiveWorkOrderTimes)]
[Route("api/renriza/ActiveWorkOrderTimes")]
public class ActiveWorkOrderTimesController : BaseODataController
{
    private readonly IActiveWorkOrderTimesRepository service;

    public ActiveWorkOrderTimesController(IActiveWorkOrderTimesRepository service)
    {
        this.service = service;
    }

    /// <summary>
    /// Get all Active Work Order Times as queryable (with $filter, $top/$skip).
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ActiveWorkOrderTimeDto>), 200)]
    public ActionResult<IQueryable<ActiveWorkOrderTimeDto>> Get()
    {
        // Returned as a queryable so $filter, $top and $skip are applied to the query itself, not
        // after loading every row.
        return Ok(service.Get());
    }

    /// <summary>
    /// Get the count of distinct operators in active work order times.
    /// </summary>
    [HttpGet("distinct-operators-count")]
    [ProducesResponseType(typeof(int), 200)]
    public async Task<ActionResult<int>> GetDistinctOperatorsCount()
    {
        // Counted by the repository, so it reflects all rows rather than any OData filter or page.
        var count = await service.GetDistinctOperatorsCountAsync();
        return Ok(count);
    }

    /// <summary>
    /// Delete an Active Work Order Time.
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission(Permission.Scope.ActiveWorkOrderTimes, Permission.AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] double key)
    {
        // The key is a double, so route values are parsed as floating-point numbers; read access
        // alone cannot reach this action because it requires Write.
        await service.DeleteAsync(key);
        return NoContent();
    }
}
