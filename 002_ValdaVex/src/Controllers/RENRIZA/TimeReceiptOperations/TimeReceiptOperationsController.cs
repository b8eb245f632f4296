/*
 * Exposes the operations view of time receipts as a read-only collection. It reuses the
 * time-receipt repository and the same "production-times" Read permission as the time receipts
 * endpoint.
 */
using ValdaVex.Infrastructure.Authorization;
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.TimeReceiptOperations;

/// <summary>
/// TimeReceiptOperationsController — Time Receipt Operations endpoint.
/// </summary>
[Route("api/renriza/TimeReceiptOperations")]
[Tags("Time Receipts")]
[RequirePermission("production-times", AccessLevel.Read)]
public class TimeReceiptOperationsController : BaseODataController
{
    private readonly ITimeReceiptsRepository _timeReceiptsService;

    public TimeReceiptOperationsController(ITimeReceiptsRepository timeReceiptsService)
    {
        _timeReceiptsService = timeReceiptsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<TimeReceiptOperationDto>), 200)]
    public ActionResult<IQueryable<TimeReceiptOperationDto>> Get()
    {
        // Calls GetOperations rather than Get, so this route lists operation rows, not receipts.
        return Ok(_timeReceiptsService.GetOperations());
    }
}
