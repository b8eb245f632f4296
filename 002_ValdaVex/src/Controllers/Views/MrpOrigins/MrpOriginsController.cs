using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Views.MrpOrigin;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.MrpOrigins;

/// <summary>
/// Unlike the renriza routes, this view controller returns a single tree object, not an OData
/// collection.
/// </summary>
[Route("api/views/mrp-origins")]
[Tags("MRP Results")]
[RequirePermission("mrp-scenarios", AccessLevel.ReadOnly)]
public class MrpOriginsController : BaseViewController
{
    private readonly IMrpOriginsRepository mrpOriginsService;

    public MrpOriginsController(IMrpOriginsRepository mrpOriginsService)
    {
        this.mrpOriginsService = mrpOriginsService;
    }

    /// <summary>
    /// Scenario-wide MRP origin tree for one line: each expandable item's own
    /// usages merged (summed) with one summed usage per consuming work order
    /// across the whole scenario.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(MrpOriginTreeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Get(
        [FromQuery] int scenarioId,
        [FromQuery] int lineId,
        CancellationToken cancellationToken)
    {
        // Both ids bind from the query; a missing one binds to 0 rather than producing a 400.
        var result = await mrpOriginsService.GetAsync(scenarioId, lineId, cancellationToken);

        // Return raw PascalCase so the client's case-sensitive Rules extractor
        // matches the DTO property names.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
