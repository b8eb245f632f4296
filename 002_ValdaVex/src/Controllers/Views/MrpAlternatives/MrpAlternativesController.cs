using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Views.MrpAlternative;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.MrpAlternatives;

/// <summary>
/// The response bypasses default camelCase serialization, matching the origins endpoint.
/// </summary>
[Route("api/views/mrp-alternatives")]
[Tags("MRP Results")]
[RequirePermission("mrp-scenarios", AccessLevel.ReadOnly)]
public class MrpAlternativesController : BaseViewController
{
    private readonly IMrpAlternativesRepository mrpAlternativesService;

    public MrpAlternativesController(IMrpAlternativesRepository mrpAlternativesService)
    {
        this.mrpAlternativesService = mrpAlternativesService;
    }

    /// <summary>
    /// Material alternatives for one replenished line. Base query =
    /// substitutions on <c>(scenarioId, itemCode)</c>; when all three
    /// BOM-usage identifiers (<c>workOrder</c>, <c>position</c>,
    /// <c>bomLine</c>) are supplied they additionally require an LFC1 demand
    /// row — see repository docs.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IReadOnlyList<MrpAlternativeDto>), StatusCodes.Status200OK)]
    public async Task<IActionResult> Get(
        [FromQuery] int scenarioId,
        [FromQuery] string itemCode,
        [FromQuery] int? workOrder,
        [FromQuery] int? position,
        [FromQuery] int? bomLine,
        CancellationToken cancellationToken)
    {
        // The BOM-usage filter applies only when all three ids are present; supplying one or two
        // silently falls back to the base query.
        MrpAlternativeBomLine? bomUsage = workOrder.HasValue && position.HasValue && bomLine.HasValue
            ? new MrpAlternativeBomLine(workOrder.Value, position.Value, bomLine.Value)
            : null;

        // itemCode is passed as bound; a missing query value is not replaced here.
        var result = await mrpAlternativesService.GetAsync(scenarioId, itemCode, bomUsage, cancellationToken);

        // Same PascalCase contract as the rest of the RENRIZA fetch surface (see
        // MrpOriginsController): the client's case-sensitive Rules extractor
        // depends on the unwrapped verbatim casing to resolve property names.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
