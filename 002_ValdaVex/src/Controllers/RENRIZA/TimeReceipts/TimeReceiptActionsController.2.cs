/*
 * Holds the time receipt actions that share the api/renriza/TimeReceipts prefix with
 * TimeReceiptsController: looking up defaults and shortages, running a calculation, cancelling a
 * receipt, and StartRunning and Stop. Each action delegates to ITimeReceiptsRepository and writes
 * the result itself. Most results go through JsonResult with the shared PascalCase options;
 * StartRunning and Stop return a raw JSON string. Literal segments such as defaults and shortages
 * outrank the other controller's {key} template, which lets the two controllers share the prefix.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Text.Json;

namespace ValdaVex.Controllers.RENRIZA.TimeReceipts;

/// <summary>
/// Unlike its sibling controllers, this one derives from ControllerBase with ApiController, so
/// invalid models are rejected with a 400 response before an action runs.
/// </summary>
[ApiController]
[Route("api/renriza/TimeReceipts")]
[Tags("Time Receipts")]
[RequirePermission("time-receipts", AccessLevel.View)]
public class TimeReceiptActionsController : ControllerBase
{
    private readonly ITimeReceiptsRepository timeReceiptsService;

    public TimeReceiptActionsController(ITimeReceiptsRepository timeReceiptsService)
    {
        this.timeReceiptsService = timeReceiptsService;
    }

    [HttpGet("defaults")]
    [ProducesResponseType(typeof(TimeReceiptDefaultsDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetDefaults(
        [FromQuery] int? docEntry,
        [FromQuery] int? lineNumber,
        [FromQuery] int? lineNumber2,
        [FromQuery] string? barcode,
        [FromQuery] string? resourceId,
        CancellationToken cancellationToken = default)
    {
        // Every lookup input is nullable, so a caller can send whichever subset it has;
        // GetDefaultsAsync decides which combination is enough.
        var result = await timeReceiptsService.GetDefaultsAsync(docEntry, lineNumber, lineNumber2, barcode, resourceId, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("shortages")]
    [ProducesResponseType(typeof(IReadOnlyList<TimeReceiptShortageDto>), 200)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> GetShortages(
        [FromQuery] int docEntry,
        [FromQuery] int lineNumber,
        [FromQuery] int lineNumber2,
        [FromQuery] decimal quantity,
        CancellationToken cancellationToken = default)
    {
        // Here the document and line numbers and the quantity are non-nullable, unlike the
        // optional inputs of GetDefaults.
        var result = await timeReceiptsService.GetShortagesAsync(docEntry, lineNumber, lineNumber2, quantity, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("calculate")]
    [ProducesResponseType(typeof(TimeCalculationResultDto), 200)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> Calculate([FromBody] TimeCalculationRequestDto request, CancellationToken cancellationToken = default)
    {
        var result = await timeReceiptsService.CalculateAsync(request, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("{key}/cancel")]
    [RequirePermission("time-receipts", AccessLevel.Edit)]
    [ProducesResponseType(204)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> Cancel([FromRoute] int key, CancellationToken cancellationToken = default)
    {
        // The user passed here comes from this class's CurrentUser property, not from a base-class
        // GetCurrentUser.
        await timeReceiptsService.CancelAsync(key, CurrentUser, cancellationToken);
        return NoContent();
    }

    [HttpPost("StartRunning")]
    [RequirePermission("time-receipts", AccessLevel.Edit)]
    [ProducesResponseType(200)]
    [ProducesResponseType(502)]
    public async Task<ActionResult> StartRunning([FromBody] JsonElement payload)
    {
        // The request body stays an untyped JsonElement, and the repository's reply string is
        // written back verbatim as application/json, so this controller reshapes neither side.
        var json = await timeReceiptsService.StartRunningAsync(payload);
        return Content(json, "application/json");
    }

    [HttpPost("Stop")]
    [RequirePermission("time-receipts", AccessLevel.Edit)]
    [ProducesResponseType(200)]
    [ProducesResponseType(502)]
    public async Task<ActionResult> Stop([FromBody] JsonElement payload)
    {
        var json = await timeReceiptsService.StopAsync(payload);
        return Content(json, "application/json");
    }

    /// <summary>
    /// Reads the UserCode claim and falls back to System when it is absent, for example for a token
    /// that lacks that claim.
    /// </summary>
    private string CurrentUser => User.FindFirst("UserCode")?.Value ?? "System";
}
