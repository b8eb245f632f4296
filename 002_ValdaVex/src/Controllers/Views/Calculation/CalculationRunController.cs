/*
 * Exposes calculation endpoints that each validate input, make one call to
 * ICalculationRunRepository and return its result as 200. Calculate is the only action that builds
 * a query object. It turns the optional product configuration text into a nullable index and
 * attaches the value from the base class's GetCurrentUser. GetDefinition trims the item code
 * before passing it on, and GetSettings takes no input.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Calculation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;
using System.Globalization;

namespace ValdaVex.Controllers.Views.Calculation;

/// <summary>
/// Calculation page: runs a calculation for an item and reads its
/// calculation definition and the calculation settings.
/// </summary>
[ApiController]
[Route("api/views/calculation")]
[Tags("Views")]
[RequirePermission("calculation", BeasBusiness.Models.Permission.AccessLevel.Browser)]
public class CalculationRunController : BaseODataController
{
    private readonly ICalculationRunRepository repository;

    public CalculationRunController(ICalculationRunRepository repository)
    {
        this.repository = repository;
    }

    /// <summary>
    /// Calculate carries an Editor-level permission attribute in addition to the class's
    /// Browser-level one; the other two actions rely on the class attribute alone. Every query
    /// parameter is optional and falls back to an empty string, false or 1 when absent.
    /// </summary>
    [HttpGet("calculate/{itemCode}")]
    [RequirePermission("calculation", BeasBusiness.Models.Permission.AccessLevel.Editor)]
    [ProducesResponseType(typeof(CalculationRunResult), 200)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> Calculate(
        [FromRoute] string itemCode,
        [FromQuery] string calculationSchema      = "",
        [FromQuery] string materialValuation      = "",
        [FromQuery] string materialValuation2     = "",
        [FromQuery] bool   oneStep                = false,
        [FromQuery] int    displayPer             = 1,
        [FromQuery] string warehouse              = "",
        [FromQuery] string iVersion               = "",
        [FromQuery] string variant                = "",
        [FromQuery] string productConfiguration = "",
        CancellationToken ct = default)
    {
        // Whitespace-only codes count as missing, so a route value of spaces is rejected the same
        // way as an empty one.
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            throw FieldValidationException.Required("itemCode");
        }

        // Optional product configuration number; empty means none. It must be a
        // non-negative integer.
        int? pcIndex = null;
        if (!string.IsNullOrWhiteSpace(productConfiguration))
        {
            // NumberStyles.Integer accepts surrounding whitespace and a leading sign, and the
            // invariant culture makes parsing independent of the server locale. For example " 3 "
            // yields 3, while "-1" parses but fails idx < 0 and "abc" fails TryParse; both of
            // these throw.
            if (!int.TryParse(productConfiguration.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var idx) || idx < 0)
            {
                throw new ArgumentException("Product configuration must be a configuration number");
            }
            pcIndex = idx;
        }

        // The string fields are copied as received and untrimmed, and displayPer is not
        // range-checked here; only the product configuration value is converted.
        var query = new CalculationRunQuery
        {
            ItemCode           = itemCode,
            CalculationSchema  = calculationSchema,
            MaterialValuation  = materialValuation,
            MaterialValuation2 = materialValuation2,
            OneStep            = oneStep,
            DisplayPer         = displayPer,
            Warehouse          = warehouse,
            IVersion           = iVersion,
            Variant            = variant,
            ProductConfiguration = pcIndex,
            CurrentUser        = GetCurrentUser()
        };

        var result = await repository.CalculateAsync(query, ct);
        return Ok(result);
    }

    [HttpGet("definition/{itemCode}")]
    [ProducesResponseType(typeof(CalculationDefinition), 200)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> GetDefinition(
        [FromRoute] string itemCode,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            throw FieldValidationException.Required("itemCode");
        }

        // Unlike Calculate, this action trims the item code, so " A100 " is looked up as "A100".
        var result = await repository.GetDefinitionAsync(itemCode.Trim(), ct);
        return Ok(result);
    }

    [HttpGet("settings")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> GetSettings(CancellationToken ct = default)
    {
        // There is no input to check, so the repository's settings object is returned as it comes.
        var result = await repository.GetSettingsAsync(ct);
        return Ok(result);
    }
}
