/*
 * Serves QC order headers: a queryable list for the OData base, a single row by charge, document
 * number and node, a keyed update, and a read-only transfer-info lookup. Reads need Read on
 * qc-orders, and the update adds Write. Every keyed action treats a null node as the empty string.
 * Transfer info is keyed by document entry and comes from the transfer repository, not from the
 * orders repository.
 */
using System.Linq;
using System.Threading.Tasks;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.QcOrders;

[Route("api/renriza/QcOrders")]
[Tags("QC Orders")]
[RequirePermission("qc-orders", BeasBusiness.Models.Permission.AccessLevel.Read)]
public class QcOrdersController : BaseODataController
{
    private readonly IQcOrdersRepository qcOrdersService;
    /// <summary>
    /// Used only by GetTransferInfo.
    /// </summary>
    private readonly IQcOrderTransferRepository qcOrderTransferService;

    public QcOrdersController(IQcOrdersRepository qcOrdersService, IQcOrderTransferRepository qcOrderTransferService)
    {
        this.qcOrdersService = qcOrdersService;
        this.qcOrderTransferService = qcOrderTransferService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcOrderDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<QcOrderDto>> Get()
    {
        // The orders query is returned unmaterialized, as in the other list endpoints.
        return Ok(qcOrdersService.Get());
    }

    [HttpGet("by-key")]
    [ProducesResponseType(typeof(QcOrderDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<QcOrderDto> GetByKey(
        [FromQuery] string chargeId,
        [FromQuery] int documentNumber,
        [FromQuery] string nodeId)
    {
        // A missing nodeId means the root row (""), never a wildcard match.
        var effectiveNodeId = nodeId ?? string.Empty;
        // AsNoTracking is used because the row is only serialized. All three key parts must match
        // exactly, and if several rows did, FirstOrDefault returns the first one without any
        // ordering.
        var row = qcOrdersService.Get()
            .AsNoTracking()
            .Where(x => x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == effectiveNodeId)
            .FirstOrDefault();

        // The not-found payload echoes the effective node, so an omitted nodeId is reported as an
        // empty NodeId.
        if (row == null)
        {
            return RENRIZANotFound("QC Order",
                ("ChargeId", chargeId), ("DocumentNumber", documentNumber), ("NodeId", effectiveNodeId));
        }

        return new JsonResult(row, RenrizaJsonOptions.PascalCase);
    }

    [HttpPut("by-key")]
    [RequirePermission("qc-orders", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(QcOrderDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> UpdateByKey(
        [FromQuery] string chargeId,
        [FromQuery] int documentNumber,
        [FromQuery] string nodeId,
        [FromBody] QcOrderDto dto)
    {
        // Same null-to-empty rule as GetByKey. Unlike GetByKey, no lookup is done here, so
        // UpdateAsync decides whether the row exists.
        var effectiveNodeId = nodeId ?? string.Empty;

        var user = GetCurrentUser();
        // The whole DTO and the current user are passed to the repository.
        var updated = await qcOrdersService.UpdateAsync(
            chargeId, documentNumber, effectiveNodeId, dto, user);

        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Read-only preview of the transfer information of a QC order.
    /// </summary>
    [HttpGet("transfer-info")]
    [ProducesResponseType(typeof(QcOrderTransferInfoDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> GetTransferInfo([FromQuery] int docEntry)
    {
        // Keyed by docEntry rather than by the charge, document and node triple that the other
        // actions use.
        var info = await qcOrderTransferService.GetTransferInfoAsync(docEntry);
        return new JsonResult(info, RenrizaJsonOptions.PascalCase);
    }
}
