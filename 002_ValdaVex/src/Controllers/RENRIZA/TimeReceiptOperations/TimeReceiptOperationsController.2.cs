/*
 * Lists time receipt operations under their own route. It reuses the time receipts repository and
 * the time-receipts View permission instead of using a dedicated repository.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.TimeReceiptOperations;

[Route("api/renriza/TimeReceiptOperations")]
[Tags("Time Receipts")]
[RequirePermission("time-receipts", AccessLevel.View)]
public class TimeReceiptOperationsController : BaseODataController
{
    private readonly ITimeReceiptsRepository timeReceiptsService;

    public TimeReceiptOperationsController(ITimeReceiptsRepository timeReceiptsService)
    {
        this.timeReceiptsService = timeReceiptsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<TimeReceiptOperationDto>), 200)]
    public ActionResult<IQueryable<TimeReceiptOperationDto>> Get()
    {
        // GetOperations, not Get, supplies the rows, so this endpoint and TimeReceiptsController
        // read different queries from the same repository.
        return Ok(timeReceiptsService.GetOperations());
    }
}
