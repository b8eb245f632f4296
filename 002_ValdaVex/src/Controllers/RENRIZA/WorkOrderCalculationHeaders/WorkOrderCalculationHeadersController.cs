/*
 * Exposes work order calculation headers through a single read endpoint that hands the
 * repository's query to the caller, with no key lookup and no writes. Access is set at class level
 * with RequirePermissionAny, naming the work-order-positions and work-orders keys at read-only
 * level.
 */
using System.Net.Mime;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationHeader;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderCalculationHeaders;

/// <summary>
/// Read-only exposure of the work order's calculation headers.
/// </summary>
[Route("api/renriza/WorkOrderCalculationHeaders")]
[Tags("Work Order Calculation Headers")]
[RequirePermissionAny(AccessLevel.ReadOnly, "work-order-positions", "work-orders")]
public class WorkOrderCalculationHeadersController : BaseODataController
{
    private readonly IWorkOrderCalculationHeadersRepository workOrderCalculationHeadersRepository;

    public WorkOrderCalculationHeadersController(IWorkOrderCalculationHeadersRepository workOrderCalculationHeadersRepository)
    {
        this.workOrderCalculationHeadersRepository = workOrderCalculationHeadersRepository;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderCalculationHeaderDto>), 200)]
    public ActionResult<IQueryable<WorkOrderCalculationHeaderDto>> Get()
    {
        // The repository's IQueryable is passed to Ok as it is; this method adds no filter,
        // ordering or paging of its own.
        return Ok(workOrderCalculationHeadersRepository.Get());
    }
}
