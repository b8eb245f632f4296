/*
 * Blocks or releases the batch behind a QC order through two POST actions under the QcOrders
 * by-key route. Both require Write on qc-orders at class level. Each passes the order key, with a
 * null node mapped to the empty string, to the same repository method. The two differ only in the
 * flag, and each returns the repository's QC order result as PascalCase JSON.
 */
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcOrders;

[ApiController]
[Route("api/renriza/QcOrders/by-key")]
[Tags("QC Orders")]
[RequirePermission("qc-orders", BeasBusiness.Models.Permission.AccessLevel.Write)]
public class QcOrderBatchStatusController : ControllerBase
{
    private readonly IQcOrdersRepository qcOrdersService;

    public QcOrderBatchStatusController(IQcOrdersRepository qcOrdersService)
    {
        this.qcOrdersService = qcOrdersService;
    }

    /// <summary>Blocks the batch of the QC order.</summary>
    [HttpPost("block")]
    [ProducesResponseType(typeof(QcOrderDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Block(
        [FromQuery] string chargeId,
        [FromQuery] int documentNumber,
        [FromQuery] string? nodeId)
    {
        // true sets the block. Unlike the edit endpoints in the other controllers, no current user
        // is passed to the repository.
        var result = await qcOrdersService.SetBatchBlockedAsync(chargeId, documentNumber, nodeId ?? string.Empty, true);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Releases the block on the batch of the QC order.</summary>
    [HttpPost("release")]
    [ProducesResponseType(typeof(QcOrderDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Release(
        [FromQuery] string chargeId,
        [FromQuery] int documentNumber,
        [FromQuery] string? nodeId)
    {
        // false clears the block. Calling Release on a batch that is not blocked reaches the same
        // repository method, with no check made here.
        var result = await qcOrdersService.SetBatchBlockedAsync(chargeId, documentNumber, nodeId ?? string.Empty, false);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
