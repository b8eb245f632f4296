/*
 * Answers available-to-promise questions for a single item, for callers with read access to the
 * "available-to-promise" permission. The analysis endpoint packs the route and query values into
 * an AvailableToPromiseQuery and returns the repository's JSON text as is. The settings endpoint
 * exposes one working-days flag.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Errors;
using BeasBusiness.Models.AvailableToPromise;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.AvailableToPromise;

[ApiController]
[Route("api/views/available-to-promise")]
[Tags("Views")]
[RequirePermission("available-to-promise", AccessLevel.Read)]
public class AvailableToPromiseController : ControllerBase
{
    private readonly IAvailableToPromiseRepository repository;

    public AvailableToPromiseController(IAvailableToPromiseRepository repository)
    {
        this.repository = repository;
    }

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
        // A route segment of only spaces, such as %20, still matches {itemCode}, so it is rejected
        // here before any query is built.
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            throw FieldValidationException.Required("itemCode");
        }

        // Omitted query values take the parameter defaults: empty strings for version, warehouse
        // and variant, and a quantity of 1.
        var query = new AvailableToPromiseQuery
        {
            ItemCode = itemCode,
            Version = version,
            Quantity = quantity,
            Warehouse = warehouse,
            Variant = variant
        };

        var result = await repository.GetAnalysisAsync(query, ct);
        // The repository returns already serialized JSON, so Content writes it unchanged instead
        // of sending it through the JSON formatter.
        return Content(result, "application/json");
    }

    /// <summary>
    /// The literal segment outranks the {itemCode} parameter in routing, so GET .../settings always
    /// reaches this action.
    /// </summary>
    [HttpGet("settings")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> GetSettings(CancellationToken ct = default)
    {
        var onlyWorkingDays = await repository.GetOnlyWorkingDaysAsync(ct);
        return Ok(new { onlyWorkingDays });
    }
}
