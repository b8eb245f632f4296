using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionList;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderPositionList;

/// <summary>
/// Read-only OData projection of Work Order Position header rows.
/// </summary>
[Route("api/renriza/WorkOrderPositionList")]
[Tags("Work Order Position List")]
[RequirePermission("work-order-positions", AccessLevel.Read)]
public class WorkOrderPositionListController : BaseODataController
{
    /// <summary>
    /// Injected per request through the constructor; the controller only forwards to it and adds no
    /// filtering of its own.
    /// </summary>
    private readonly IWorkOrderPositionListRepository workOrderPositionListService;

    public WorkOrderPositionListController(IWorkOrderPositionListRepository workOrderPositionListService)
    {
        this.workOrderPositionListService = workOrderPositionListService;
    }

    /// <summary>
    /// Gets a queryable collection of Work Order Position headers.
    /// Supports OData query options including $filter, $select, $expand,
    /// $count, $orderby, $skip, $top.
    /// Use $filter=keyDocEntry eq X to filter by DocEntry.
    /// </summary>
    /// <returns>An OData queryable collection of position headers.</returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderPositionListDto>), 200)]
    public ActionResult<IQueryable<WorkOrderPositionListDto>> Get()
    {
        // The query is handed back unexecuted, so OData options such as $filter and $top are
        // applied to it before anything is read; materializing it here would load every header row
        // first.
        return Ok(workOrderPositionListService.Get());
    }
}
