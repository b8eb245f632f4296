using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Calculation;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.Calculation;

/// <summary>
/// Calculation analysis view endpoints.
/// </summary>
[ApiController]
[Route("api/views/calculation")]
[Tags("Views")]
[RequirePermission("calculation", AccessLevel.READ)]
public class CalculationRunController : BaseODataController
{
    private readonly ICalculationRunRepository repository;

    public CalculationRunController(ICalculationRunRepository repository)
    {
        this.repository = repository;
    }

    /// <summary>
    /// Run a calculation analysis for an item.
    /// </summary>
    /// <param name="itemCode">Item number to analyze.</param>
    /// <param name="calculationSchema">Calculation schema.</param>
    /// <param name="lotSize">Quantity per lot.</param>
    /// <param name="materialValuation">First material valuation.</param>
    /// <param name="materialValuation2">Second material valuation.</param>
    /// <param name="oneStep">When true, performs 1-step calculation.</param>
    /// <param name="displayPer">Divisor for display formatting. Defaults to 1.</param>
    [HttpGet("calculate/{itemCode}")]
    [RequirePermission("calculation", AccessLevel.ADVANCED)]
    [ProducesResponseType(typeof(BeasBusiness.Models.Calculation.CalculationRunResult), 200)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> Calculate(
        [FromRoute] string itemCode,
        [FromQuery] string calculationSchema = "",
        [FromQuery] decimal lotSize = 0m,
        [FromQuery] string materialValuation = "",
        [FromQuery] string materialValuation2 = "",
        [FromQuery] bool oneStep = false,
        [FromQuery] int displayPer = 1,
        [FromQuery] string warehouse = "",
        [FromQuery] string iVersion = "",
        [FromQuery] string variant = "",
        [FromQuery] string productConfiguration = "",
        CancellationToken ct = default)
    {

        // Only the item code is checked; every other parameter keeps its default when omitted, for
        // example lotSize 0 and displayPer 1.
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            return BadRequest(new { error = "Item code is required" });
        }

        // Unlike GetDefinition, the item code is passed on untrimmed, so surrounding spaces reach
        // the calculation.
        var queryParams = new BeasBusiness.Models.Calculation.CalculationRunQuery
        {
            ItemCode               = itemCode,
            CalculationSchema      = calculationSchema,
            LotSize                = lotSize,
            MaterialValuation      = materialValuation,
            MaterialValuation2     = materialValuation2,
            OneStep                = oneStep,
            DisplayPer             = displayPer,
            Warehouse              = warehouse,
            IVersion               = iVersion,
            Variant                = variant,
            ProductConfiguration   = productConfiguration,
            CurrentUser            = GetCurrentUser()
        };

        // This action also needs ADVANCED access on "calculation", on top of the READ access the
        // class requires for the other actions.
        var result = await repository.CalculateAsync(queryParams, ct);
        return Ok(result);
    }

    /// <summary>
    /// Get item definition for the calculation analysis page.
    /// </summary>
    /// <param name="itemCode">Item number to retrieve the definition for.</param>
    [HttpGet("definition/{itemCode}")]
    [ProducesResponseType(typeof(CalculationDefinition), 200)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> GetDefinition(
        [FromRoute] string itemCode,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            return BadRequest(new { error = "Item code is required" });
        }

        // The code is trimmed here, so " A1 " and "A1" load the same definition.
        var result = await repository.GetDefinitionAsync(itemCode.Trim(), ct);
        return Ok(result);
    }

    /// <summary>
    /// Get calculation settings for UI dropdowns.
    /// </summary>
    [HttpGet("settings")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> GetSettings(
        CancellationToken ct = default)
    {
        var result = await repository.GetSettingsAsync(ct);
        return Ok(result);
    }
}
