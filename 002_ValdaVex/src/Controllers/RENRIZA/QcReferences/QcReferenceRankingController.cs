using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcReferences;

/// <summary>
/// Acciones de ranking delegantes de la UI: recalcula el orden
/// y persiste un orden propuesto por el cliente. Compañero del
/// QcReferencesController clásico.
/// </summary>
[ApiController]
[Route("api/renriza/QcReferences")]
[Tags("QC References")]
[RequirePermission("item-quality-control", AccessLevel.Update)]
public class QcReferenceRankingController : ControllerBase
{
    /// <summary>
    /// Shares the route prefix of the OData references controller; the "rank" and "reorder"
    /// segments keep the routes apart.
    /// </summary>
    private readonly IQcReferencesRepository qcReferencesService;

    public QcReferenceRankingController(IQcReferencesRepository qcReferencesService)
    {
        this.qcReferencesService = qcReferencesService;
    }

    /// <summary>Recalcula el orden de las referencias del artículo.</summary>
    [HttpPost("rank")]
    [ProducesResponseType(204)]
    public async Task<ActionResult> Rank([FromQuery] string itemCode)
    {
        // Always answers 204 once the call returns; a null or unknown itemCode is passed to the
        // repository unchanged.
        await qcReferencesService.RankAsync(itemCode);
        return NoContent();
    }

    /// <summary>Aplica el orden propuesto por el cliente.</summary>
    [HttpPost("reorder")]
    [ProducesResponseType(204)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Reorder(
        [FromQuery] string itemCode,
        [FromBody] IReadOnlyList<int> numbers)
    {
        // The numbers are taken in the order the client sent them; a 409 is declared for orders
        // the repository rejects.
        await qcReferencesService.ReorderAsync(itemCode, numbers);
        return NoContent();
    }
}
