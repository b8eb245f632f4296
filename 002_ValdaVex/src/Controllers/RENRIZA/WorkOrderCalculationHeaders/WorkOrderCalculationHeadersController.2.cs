/*
 * Publishes work order calculation headers read-only: the single GET action returns the
 * repository's query unchanged, and the controller defines no lookup by key and no write action.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Exceptions;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationHeader;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderCalculationHeaders;

/// <summary>
/// Read-only endpoints for Work Order Calculation Headers.
/// </summary>
[Route("api/renriza/WorkOrderCalculationHeaders")]
[Tags("Work Order Calculation Headers")]
[RequirePermission("work-orders", AccessLevel.Read)]
public class WorkOrderCalculationHeadersController : BaseODataController
{
    /// <summary>
    /// Readonly reference to the injected repository, assigned in the constructor and used by each
    /// call to Get.
    /// </summary>
    private readonly IWorkOrderCalculationHeadersRepository workOrderCalculationHeadersRepository;

    public WorkOrderCalculationHeadersController(IWorkOrderCalculationHeadersRepository workOrderCalculationHeadersRepository)
    {
        this.workOrderCalculationHeadersRepository = workOrderCalculationHeadersRepository;
    }

    /// <summary>
    /// Returns an OData-queryable collection of calculation headers.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderCalculationHeaderDto>), 200)]
    public ActionResult<IQueryable<WorkOrderCalculationHeaderDto>> Get()
    {
        // Nothing is materialized here; the query goes to Ok as is, so rows are fetched only when
        // the result is enumerated.
        return Ok(workOrderCalculationHeadersRepository.Get());
    }
}
