/*
 * Manages work-order status records over HTTP, each identified by a single string key. The list
 * and key-lookup actions read through the injected repository. Create, update and delete forward
 * to that repository too, and only create and update pass the current user along. READ on
 * workorder-statuses covers the class, and each write action additionally requires WRITE on it.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrders;

[Route("api/renriza/WorkOrderStatuses")]
[Tags("Work Orders")]
[RequirePermission("workorder-statuses", AccessLevel.READ)]
public class WorkOrderStatusesController : BaseODataController
{
    /// <summary>
    /// Injected once and used by every action for both queries and changes.
    /// </summary>
    private readonly IWorkOrderStatusesRepository workOrderStatusesService;

    public WorkOrderStatusesController(IWorkOrderStatusesRepository workOrderStatusesService)
    {
        this.workOrderStatusesService = workOrderStatusesService;
    }

    /// <summary>
    /// Zwraca listę statusów zleceń.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderStatusDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<WorkOrderStatusDto>> Get() => Ok(workOrderStatusesService.Get());

    /// <summary>
    /// Zwraca szczegóły pojedynczego statusu.
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(WorkOrderStatusDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderStatusDto>> Get([FromRoute] string key)
    {
        // The key arrives as a string from the route and is passed unchanged to the lookup.
        var result = await workOrderStatusesService.GetByKeyAsync(key);
        // A null result yields a 404 carrying the WORK_ORDER_STATUS code and the requested key.
        if (result is null) return RENRIZANotFound("WORK_ORDER_STATUS", key);
        return Ok(result);
    }

    [HttpPost]
    [RequirePermission("workorder-statuses", AccessLevel.WRITE)]
    [ProducesResponseType(typeof(WorkOrderStatusDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<WorkOrderStatusDto>> Post([FromBody] WorkOrderStatusDto dto)
    {
        // The user is read before the create so the repository receives it with dto.
        var user = GetCurrentUser();
        var result = await workOrderStatusesService.CreateAsync(dto, user);
        // The link key is taken from result.StatusId, so the identifier the repository returned
        // builds the Location header for the keyed Get.
        return CreatedAtAction(nameof(Get), new { key = result.StatusId }, result);
    }

    [HttpPut("{key}")]
    [RequirePermission("workorder-statuses", AccessLevel.WRITE)]
    [ProducesResponseType(typeof(WorkOrderStatusDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderStatusDto>> Put([FromRoute] string key, [FromBody] WorkOrderStatusDto dto)
    {
        var user = GetCurrentUser();
        // The route key picks the status and dto holds the new values. The repository result is
        // returned with 200.
        var result = await workOrderStatusesService.UpdateAsync(key, dto, user);
        return Ok(result);
    }

    [HttpDelete("{key}")]
    [RequirePermission("workorder-statuses", AccessLevel.WRITE)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // Only the key is passed here and no user is resolved for this call. Completion gives 204.
        await workOrderStatusesService.DeleteAsync(key);
        return NoContent();
    }
}
