/*
 * Exposes time-receipt operations under api/renriza/TimeReceipts, each a thin pass-through to
 * ITimeReceiptsRepository. The class-level attribute asks for View on production-times, and
 * Cancel, StartRunning and Stop also carry an Edit-level attribute. Defaults, shortages and
 * calculate return the repository result through JsonResult with RenrizaJsonOptions.PascalCase.
 * Cancel answers 204 with no body. StartRunning and Stop relay the repository's string reply
 * unchanged as application/json. The controller keeps no state between requests; only CurrentUser
 * is derived from the request, and only Cancel uses it.
 */
using ValdaVex.Infrastructure.Authorization;
using Permission = BeasBusiness.Models.Permission;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.TimeReceipts;

/// <summary>
/// Time-receipt action routes (<c>/TimeReceipts/defaults|shortages|calculate|{key}/cancel|Stop|StartRunning</c>).
/// </summary>
[ApiController]
[Route("api/renriza/TimeReceipts")]
[Tags("Time Receipts")]
[RequirePermission("production-times", Permission.AccessLevel.View)]
public class TimeReceiptActionsController(ITimeReceiptsRepository timeReceiptsService) : ControllerBase
{
    /// <summary>
    /// Reads the "UserCode" claim of the signed-in principal; when the claim is absent, FindFirst
    /// gives null, so the value falls back to the literal "System" rather than being null.
    /// </summary>
    private string CurrentUser => User.FindFirst("UserCode")?.Value ?? "System";

    /// <summary>GET /TimeReceipts/defaults — draft/default time-receipt payload.</summary>
    [HttpGet("defaults")]
    [ProducesResponseType(typeof(BeasBusiness.Models.TimeReceipt.TimeReceiptDefaultsDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetDefaults(
        [FromQuery] int? docEntry, [FromQuery] int? lineNumber, [FromQuery] int? lineNumber2, [FromQuery] string? barcode, [FromQuery] string? resourceId,
        CancellationToken cancellationToken = default)
    {
        // All five lookup values are nullable and forwarded untouched, so the repository decides
        // which combination identifies the position and what happens when none is supplied;
        // JsonResult applies the PascalCase options instead of the default formatter.
        var result = await timeReceiptsService.GetDefaultsAsync(docEntry, lineNumber, lineNumber2, barcode, resourceId, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>GET /TimeReceipts/shortages — shortage lines of a work-order position.</summary>
    [HttpGet("shortages")]
    [ProducesResponseType(typeof(IReadOnlyList<BeasBusiness.Models.TimeReceipt.TimeReceiptShortageDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> GetShortages(
        [FromQuery] int docEntry, [FromQuery] int lineNumber, [FromQuery] int lineNumber2, [FromQuery] decimal quantity,
        CancellationToken cancellationToken = default)
    {
        // These query values are non-nullable, so an omitted docEntry, line number or quantity
        // reaches the repository as 0 instead of null.
        var shortages = await timeReceiptsService.GetShortagesAsync(docEntry, lineNumber, lineNumber2, quantity, cancellationToken);
        return new JsonResult(shortages, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>POST /TimeReceipts/calculate — preview duration/bonus/remaining quantity.</summary>
    [HttpPost("calculate")]
    [ProducesResponseType(typeof(BeasBusiness.Models.TimeReceipt.TimeCalculationResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> Calculate([FromBody] BeasBusiness.Models.TimeReceipt.TimeCalculationRequestDto request, CancellationToken cancellationToken = default)
    {
        var result = await timeReceiptsService.CalculateAsync(request, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>POST /TimeReceipts/{key}/cancel — cancel a time receipt.</summary>
    [HttpPost("{key}/cancel")]
    [RequirePermission("production-times", Permission.AccessLevel.Edit)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<IActionResult> Cancel([FromRoute] int key, CancellationToken cancellationToken = default)
    {
        // Besides the route key, the repository gets the acting user code or "System"; nothing is
        // returned, so success is an empty 204.
        await timeReceiptsService.CancelAsync(key, CurrentUser, cancellationToken);
        return NoContent();
    }

    /// <summary>POST /TimeReceipts/StartRunning — proxy to the production-timing API.</summary>
    [HttpPost("StartRunning")]
    [RequirePermission("production-times", Permission.AccessLevel.Edit)]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<ActionResult> StartRunning([FromBody] global::System.Text.Json.JsonElement payload)
    {
        // The body is kept as a raw JsonElement and handed over without mapping to a DTO, and the
        // returned string is written as-is without re-serializing, so the response shape is
        // whatever the repository returns.
        var body = await timeReceiptsService.StartRunningAsync(payload);
        return Content(body, "application/json");
    }

    /// <summary>POST /TimeReceipts/Stop — proxy to the production-timing API.</summary>
    [HttpPost("Stop")]
    [RequirePermission("production-times", Permission.AccessLevel.Edit)]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<ActionResult> Stop([FromBody] global::System.Text.Json.JsonElement payload)
    {
        // Same relay as StartRunning, with the payload going to StopAsync instead.
        var body = await timeReceiptsService.StopAsync(payload);
        return Content(body, "application/json");
    }
}
