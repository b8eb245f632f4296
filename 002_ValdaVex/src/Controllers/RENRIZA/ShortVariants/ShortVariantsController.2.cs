/*
 * Reads short variants in two ways: the full queryable through Get, and a per-item list through
 * ForItem. ForItem is awaited, and its result is written with the shared PascalCase serializer
 * options rather than the app-wide formatter settings.
 */
using BeasBusiness.Models.ShortVariant;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ShortVariants;

[Route("api/renriza/ShortVariants")]
[Tags("Calculation")]
public class ShortVariantsController : BaseODataController
{
    private readonly IShortVariantsRepository shortVariantsService;

    public ShortVariantsController(IShortVariantsRepository shortVariantsService)
    {
        this.shortVariantsService = shortVariantsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ShortVariantDto>), 200)]
    public ActionResult<IQueryable<ShortVariantDto>> Get()
    {
        return Ok(shortVariantsService.Get());
    }

    [HttpGet("ForItem")]
    [ProducesResponseType(typeof(List<ShortVariantDto>), 200)]
    public async Task<IActionResult> GetForItem([FromQuery] string? itemCode = null, CancellationToken cancellationToken = default)
    {
        // itemCode is optional; when it is omitted, null is passed to GetForItemAsync unchanged
        // and the repository decides what that means.
        var list = await shortVariantsService.GetForItemAsync(itemCode, cancellationToken);
        return new JsonResult(list, Others.Shared.RenrizaJsonOptions.PascalCase);
    }
}
