/*
 * Reads a resource's cost-rate rows and saves a posted list of them through
 * IResourceCostRatesRepository, and both calls are keyed by the resource code in the route. GET
 * needs only the class-level read permission, while PUT adds a write requirement. Both responses
 * are built as JsonResult with RenrizaJsonOptions.PascalCase instead of the default output
 * formatting.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Routing;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.ResourceCostRate;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Resources;

/// <summary>
/// Per-resource cost-rate endpoints: reads and saves the cost-rate rows
/// of a single resource.
/// </summary>
[ApiController]
[Route("api/renriza/Resources")]
[Tags("Resources")]
[RequirePermission("resources", AccessLevel.Read)]
public class ResourceCostRatesController : ControllerBase
{
    private readonly IResourceCostRatesRepository resourceCostRatesService;

    public ResourceCostRatesController(IResourceCostRatesRepository resourceCostRatesService)
    {
        this.resourceCostRatesService = resourceCostRatesService;
    }

    [HttpGet("{keyResourceCode}/cost-rates")]
    [ProducesResponseType(typeof(List<ResourceCostRateDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> GetCostRates([FromRoute] string keyResourceCode)
    {
        var result = await resourceCostRatesService.GetForResourceAsync(keyResourceCode);
        // PascalCase options keep the DTO property names as declared in the response.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPut("{keyResourceCode}/cost-rates")]
    [RequirePermission("resources", AccessLevel.Write)]
    [ProducesResponseType(typeof(List<ResourceCostRateDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> SaveCostRates(
        [FromRoute] string keyResourceCode,
        [FromBody] List<ResourceCostRateDto> rows)
    {
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        // The whole row list goes to the repository in one call with the caller's UserCode, or
        // "System" without that claim, and the rows it returns, not the posted ones, form the
        // response.
        var saved = await resourceCostRatesService.SaveForResourceAsync(keyResourceCode, rows, userCode);
        return new JsonResult(saved, RenrizaJsonOptions.PascalCase);
    }
}
