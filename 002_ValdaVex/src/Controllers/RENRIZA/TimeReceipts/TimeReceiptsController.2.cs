/*
 * Provides list, lookup, create, update and delete for time receipts, keyed by an integer system
 * number. The list is returned through Ok as the repository's queryable, while single reads and
 * writes are serialized through JsonResult with the shared PascalCase options. The class declares
 * the time-receipts View permission, and create, update and delete also declare Edit. Create and
 * update pass GetCurrentUser to the repository; delete passes no user.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.TimeReceipts;

[Route("api/renriza/TimeReceipts")]
[Tags("Time Receipts")]
[RequirePermission("time-receipts", AccessLevel.View)]
public class TimeReceiptsController : BaseODataController
{
    private readonly ITimeReceiptsRepository timeReceiptsService;

    public TimeReceiptsController(ITimeReceiptsRepository timeReceiptsService)
    {
        this.timeReceiptsService = timeReceiptsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<TimeReceiptDto>), 200)]
    public ActionResult<IQueryable<TimeReceiptDto>> Get()
    {
        return Ok(timeReceiptsService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(TimeReceiptDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<TimeReceiptDto>> Get([FromRoute] int key)
    {
        var time = await timeReceiptsService.GetByKeyAsync(key);
        if (time == null)
            return RENRIZANotFound("Time Receipt", ("SystemNumber", (object)key));

        return new JsonResult(time, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("time-receipts", AccessLevel.Edit)]
    [ProducesResponseType(typeof(TimeReceiptDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    [ProducesResponseType(502)]
    public async Task<ActionResult<TimeReceiptDto>> Post([FromBody] TimeReceiptDto dto, CancellationToken cancellationToken = default)
    {
        var created = await timeReceiptsService.CreateAsync(dto, GetCurrentUser(), cancellationToken);
        // Setting StatusCode to 201 on a JsonResult changes only the status; unlike
        // CreatedAtAction, it adds no Location header.
        return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }

    [HttpPut("{key}")]
    [RequirePermission("time-receipts", AccessLevel.Edit)]
    [ProducesResponseType(typeof(TimeReceiptDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<TimeReceiptDto>> Put([FromRoute] int key, [FromBody] TimeReceiptDto dto, CancellationToken cancellationToken = default)
    {
        // The key from the route and the body are passed separately to UpdateAsync, together with
        // the current user and the cancellation token.
        var updated = await timeReceiptsService.UpdateAsync(key, dto, GetCurrentUser(), cancellationToken);
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("{key}")]
    [RequirePermission("time-receipts", AccessLevel.Edit)]
    [ProducesResponseType(204)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> Delete([FromRoute] int key, CancellationToken cancellationToken = default)
    {
        // Unlike the Cancel action in TimeReceiptActionsController, deletion passes no user to the
        // repository.
        await timeReceiptsService.DeleteAsync(key, cancellationToken);
        return NoContent();
    }
}
