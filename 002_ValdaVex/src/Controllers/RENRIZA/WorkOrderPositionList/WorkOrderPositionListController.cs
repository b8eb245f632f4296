/*
 * Returns the flat list of work order positions as the repository's query wrapped in Ok, for
 * callers with read-only access to work-orders positions under the work-order-positions key.
 */
using System.Net.Mime;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionList;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderPositionList;

/// <summary>
/// Read-only flat grid list of every work order position.
/// </summary>
[Route("api/renriza/WorkOrderPositionList")]
[Tags("Work Order Position List")]
[RequirePermission("work-order-positions", AccessLevel.ReadOnly)]
public class WorkOrderPositionListController : BaseODataController
{
    private readonly IWorkOrderPositionListRepository workOrderPositionListService;

    public WorkOrderPositionListController(IWorkOrderPositionListRepository workOrderPositionListService)
    {
        this.workOrderPositionListService = workOrderPositionListService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderPositionListDto>), 200)]
    public ActionResult<IQueryable<WorkOrderPositionListDto>> Get()
    {
        // No key, filter or paging is applied here; the injected repository alone decides which
        // rows the query covers.
        return Ok(workOrderPositionListService.Get());
    }
}
