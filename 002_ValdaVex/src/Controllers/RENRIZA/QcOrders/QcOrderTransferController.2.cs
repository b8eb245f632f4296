/*
 * Runs the QC transfer of an order and previews its destination warehouse, both keyed by document
 * entry. Both actions sit under the class-level Write permission on qc-orders, so even the GET
 * preview requires Write. The controller only forwards to the transfer repository and serializes
 * the repository's result as PascalCase JSON.
 */
using System.Threading.Tasks;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcOrders;

[ApiController]
[Route("api/renriza/QcOrders")]
[Tags("QC Orders")]
[RequirePermission("qc-orders", BeasBusiness.Models.Permission.AccessLevel.Write)]
public class QcOrderTransferController : ControllerBase
{
    private readonly IQcOrderTransferRepository qcOrderTransferService;

    public QcOrderTransferController(IQcOrderTransferRepository qcOrderTransferService)
    {
        this.qcOrderTransferService = qcOrderTransferService;
    }

    /// <summary>
    /// Executes the QC transfer of the order with the lines given in the request.
    /// </summary>
    [HttpPost("transfer")]
    [ProducesResponseType(typeof(QcOrderTransferResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Transfer(
        [FromQuery] int docEntry,
        [FromBody] QcOrderTransferRequestDto request)
    {
        // The body carries the lines to move. The 400, 404 and 409 outcomes listed above are not
        // produced in this method itself, which only awaits the repository and serializes its
        // result.
        var result = await qcOrderTransferService.TransferAsync(docEntry, request);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Preview of the transfer destination for Accept or, with <c>rejected</c>, for Reject.
    /// </summary>
    [HttpGet("transfer/warehouse-proposal")]
    [ProducesResponseType(typeof(QcOrderWarehouseProposalDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> GetWarehouseProposal(
        [FromQuery] int docEntry,
        [FromQuery] bool rejected = false)
    {
        // rejected defaults to false, so omitting it previews the Accept destination;
        // ?rejected=true previews the Reject destination instead.
        var proposal = await qcOrderTransferService.GetWarehouseProposalAsync(docEntry, rejected);
        return new JsonResult(proposal, RenrizaJsonOptions.PascalCase);
    }
}
