/*
 * Manages time receipts as a read/write resource keyed by an integer. Read on "production-times"
 * is required throughout, and Write is added for changes. Single-record reads and writes build a
 * JsonResult with the PascalCase options. Creation sets status 201 on that result directly instead
 * of using CreatedAtAction, so no location is returned. Create, update and delete pass the
 * request's cancellation token on to the repository, and create and update also supply the current
 * user.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.TimeReceipts;

[Route("api/renriza/TimeReceipts")]
[Tags("Time Receipts")]
[RequirePermission("production-times", AccessLevel.Read)]
public class TimeReceiptsController : BaseODataController
{
    private readonly ITimeReceiptsRepository _timeReceiptsService;

    public TimeReceiptsController(ITimeReceiptsRepository timeReceiptsService)
    {
        _timeReceiptsService = timeReceiptsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<TimeReceiptDto>), 200)]
    public ActionResult<IQueryable<TimeReceiptDto>> Get()
    {
        return Ok(_timeReceiptsService.Get());
    }

    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_ARBZEIT")]
    [ProducesResponseType(typeof(TimeReceiptDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<TimeReceiptDto>> Get([FromRoute] int key)
    {
        var dto = await _timeReceiptsService.GetByKeyAsync(key);
        // Null from the repository becomes not-found under the "TIME_RECEIPT" tag, with the
        // integer key passed as given.
        if (dto == null) return RENRIZANotFound("TIME_RECEIPT", key);
        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("production-times", AccessLevel.Write)]
    [ProducesResponseType(typeof(TimeReceiptDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    [ProducesResponseType(502)]
    public async Task<ActionResult<TimeReceiptDto>> Post(
        [FromBody] TimeReceiptDto dto,
        CancellationToken cancellationToken = default)
    {
        var created = await _timeReceiptsService.CreateAsync(dto, GetCurrentUser(), cancellationToken);
        // A JsonResult answers 200 unless StatusCode is set, so the 201 is assigned here
        // explicitly.
        return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }

    [HttpPut("{key}")]
    [RequirePermission("production-times", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_ARBZEIT")]
    [ProducesResponseType(typeof(TimeReceiptDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<TimeReceiptDto>> Put(
        [FromRoute] int key,
        [FromBody] TimeReceiptDto dto,
        CancellationToken cancellationToken = default)
    {
        var updated = await _timeReceiptsService.UpdateAsync(key, dto, GetCurrentUser(), cancellationToken);
        // The route key and the body go to the repository separately, and nothing here checks that
        // they match.
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("{key}")]
    [RequirePermission("production-times", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> Delete(
        [FromRoute] int key,
        CancellationToken cancellationToken = default)
    {
        await _timeReceiptsService.DeleteAsync(key, cancellationToken);
        // 204 follows once the repository call completes without throwing.
        return NoContent();
    }

}
