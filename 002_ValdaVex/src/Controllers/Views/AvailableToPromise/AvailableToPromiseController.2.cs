using BeasBusiness.Models.AvailableToPromise;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.AvailableToPromise;

/// <summary>
/// Manages resources related to available to promise.
/// </summary>
[ApiController]
[Route("api/views/available-to-promise")]
[Tags("Views")]
public class AvailableToPromiseController : ControllerBase
{
    private readonly IAvailableToPromiseRepository repository;

    public AvailableToPromiseController(IAvailableToPromiseRepository repository)
    {
        this.repository = repository;
    }

    /// <summary>
    /// Retrieves available-to-promise analysis data for the given item code query parameters.
    /// </summary>
    /// <param name="itemCode">Item number to analyze, required.</param>
    /// <param name="version">Version filter, optional.</param>
    /// <param name="quantity">Quantity to validate against available inventory, optional.</param>
    /// <param name="warehouse">Warehouse filter, optional.</param>
    /// <param name="variant">Variant filter, optional.</param>
    /// <param name="ct">Optional cancellation token.</param>
    /// <returns>HTTP 200 OK with ATP JSON result, or HTTP 400 Bad Request when parameters are invalid.</returns>
    [HttpGet("{itemCode}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> GetAnalysis(
        [FromRoute] string itemCode,
        [FromQuery] string version = "",
        [FromQuery] decimal quantity = 1m,
        [FromQuery] string warehouse = "",
        [FromQuery] string variant = "",
        CancellationToken ct = default)
    {
        // A route segment made only of whitespace is rejected here; an empty segment does not
        // match this route at all.
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            return BadRequest(new { error = "Item code is required" });
        }

        // quantity defaults to 1, so an analysis without a quantity checks a single unit; empty
        // strings mean no filter for version, warehouse and variant.
        var query = new AvailableToPromiseQuery
        {
            ItemCode = itemCode,
            Version = version,
            Quantity = quantity,
            Warehouse = warehouse,
            Variant = variant
        };

        var result = await repository.GetAnalysisAsync(query, ct);
        // The repository returns JSON already serialised as a string, so it is sent as raw content
        // with no second serialisation.
        return Content(result, "application/json");
    }

    /// <summary>
    /// Get ATP settings (working days configuration).
    /// </summary>
    [HttpGet("settings")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> GetSettings(CancellationToken ct = default)
    {
        var onlyWorkingDays = await repository.GetOnlyWorkingDaysAsync(ct);
        // The flag is wrapped in an object, so the client reads a named OnlyWorkingDays field
        // rather than a bare true or false.
        return Ok(new { OnlyWorkingDays = onlyWorkingDays });
    }
}
