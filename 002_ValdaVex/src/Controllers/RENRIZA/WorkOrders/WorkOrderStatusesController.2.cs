/*
 * Exposes create, read, update and delete endpoints for work order statuses, keyed by a string
 * StatusId. Each endpoint passes straight through to the injected status repository. Reading needs
 * View access on "workorder-statuses" through the class attribute, while create, update and delete
 * also demand Edit. Only the single-item read turns a missing record into a not-found response
 * itself. The write actions return whatever the repository yields, and create and update pass the
 * caller's identity from GetCurrentUser.
 */
using Microsoft.AspNetCore.Mvc;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Exceptions;
using ValdaVex.Others.Shared;
using ValdaVex.Others.Shared.Metadata;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;
using BeasBusiness.Services.Repositories.Entities;
using System.Net.Http;

namespace ValdaVex.Controllers.RENRIZA.WorkOrders;

/// <summary>
/// Controller für WorkOrderStatus-Verwaltung
/// </summary>
[Route("api/renriza/WorkOrderStatuses")]
[Tags("Work Orders")]
[RequirePermission("workorder-statuses", AccessLevel.View)]
public class WorkOrderStatusesController : BaseODataController
{
    /// <summary>
    /// Repository supplied by dependency injection; every action delegates to it and the controller
    /// keeps no other state.
    /// </summary>
    private readonly IWorkOrderStatusesRepository workOrderStatusesService;

    public WorkOrderStatusesController(IWorkOrderStatusesRepository workOrderStatusesService)
    {
        this.workOrderStatusesService = workOrderStatusesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderStatusDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<WorkOrderStatusDto>> Get()
    {
        // The query is handed back as IQueryable without being enumerated here, so filtering and
        // materialization happen after this method returns.
        return this.Ok(this.workOrderStatusesService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(WorkOrderStatusDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderStatusDto>> Get([FromRoute] string key)
    {
        var result = await this.workOrderStatusesService.GetByKeyAsync(key);

        if (result == null)
        {
            // Reports the missing status together with its identifying field, e.g. key "OPEN"
            // gives a not-found naming StatusId "OPEN".
            return this.RENRIZANotFound("Work Order Status", ("StatusId", key));
        }

        return Ok(result);
    }

    [HttpPost]
    [RequirePermission("workorder-statuses", AccessLevel.Edit)]
    [ProducesResponseType(typeof(WorkOrderStatusDto), StatusCodes.Status201Created)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<WorkOrderStatusDto>> Post([FromBody] WorkOrderStatusDto dto)
    {
        var currentUser = GetCurrentUser();
        var created = await this.workOrderStatusesService.CreateAsync(dto, currentUser);
        // nameof resolves to "Get", and supplying a key route value selects the {key} overload, so
        // the Location header points at the StatusId of the record the repository returned.
        return this.CreatedAtAction(nameof(this.Get), new { key = created.StatusId }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("workorder-statuses", AccessLevel.Edit)]
    [ProducesResponseType(typeof(WorkOrderStatusDto), StatusCodes.Status200OK)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderStatusDto>> Put([FromRoute] string key, [FromBody] WorkOrderStatusDto dto)
    {
        var currentUser = GetCurrentUser();
        var updated = await this.workOrderStatusesService.UpdateAsync(key, dto, currentUser);
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("workorder-statuses", AccessLevel.Edit)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // The repository call returns nothing; the 204 is sent once it completes without throwing.
        await this.workOrderStatusesService.DeleteAsync(key);
        return NoContent();
    }
}
