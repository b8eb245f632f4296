/*
 * Publishes short variants read-only in two shapes. One is the full queryable from the repository.
 * The other is a per-item list serialized with the PascalCase JSON options instead of the default
 * formatter.
 */
using Microsoft.AspNetCore.Mvc;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models;
using BeasBusiness.Models.ShortVariant;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.ShortVariants;

/// <summary>
/// ShortVariantsController — read-only controller for /api/renriza/ShortVariants.
/// </summary>
[Route("api/renriza/ShortVariants")]
[Tags("Calculation")]
public class ShortVariantsController : BaseODataController
{
    private readonly IShortVariantsRepository _shortVariantsService;

    public ShortVariantsController(IShortVariantsRepository shortVariantsService)
    {
        _shortVariantsService = shortVariantsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ShortVariantDto>), 200)]
    public ActionResult<IQueryable<ShortVariantDto>> Get()
    {
        return Ok(_shortVariantsService.Get());
    }

    /// <summary>Short variants for the given item code.</summary>
    [HttpGet("ForItem")]
    [ProducesResponseType(typeof(List<ShortVariantDto>), 200)]
    public async Task<IActionResult> GetForItem(
        [FromQuery] string? itemCode = null,
        CancellationToken cancellationToken = default)
    {
        // itemCode defaults to null when the query string omits it, and is forwarded unchanged
        // together with the request's cancellation token.
        var variants = await _shortVariantsService.GetForItemAsync(itemCode, cancellationToken);
        // Building a JsonResult with explicit options means property names follow the PascalCase
        // settings for this response only.
        return new JsonResult(variants, RenrizaJsonOptions.PascalCase);
    }
}
