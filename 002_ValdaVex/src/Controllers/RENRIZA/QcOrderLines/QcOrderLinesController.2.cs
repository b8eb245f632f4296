/*
 * Exposes QC order lines over HTTP with a read endpoint and a keyed update. The read endpoint
 * returns the repository's line query to the OData base controller. The update passes the key, the
 * body and the current user to the repository and returns the repository's result as PascalCase
 * JSON.
 */
using System.Linq;
using System.Threading.Tasks;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcOrderLines;

[Route("api/renriza/QcOrderLines")]
[Tags("QC Order Lines")]
[RequirePermission("qc-orders", BeasBusiness.Models.Permission.AccessLevel.Read)]
public class QcOrderLinesController : BaseODataController
{
    private readonly IQcOrderLinesRepository qcOrderLinesService;

    public QcOrderLinesController(IQcOrderLinesRepository qcOrderLinesService)
    {
        this.qcOrderLinesService = qcOrderLinesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcOrderLineDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<QcOrderLineDto>> Get()
    {
        // The query is handed back without being materialized here.
        return Ok(qcOrderLinesService.Get());
    }

    [HttpPut("by-key")]
    [RequirePermission("qc-orders", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(QcOrderLineDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> UpdateByKey(
        [FromQuery] string chargeId,
        [FromQuery] int documentNumber,
        [FromQuery] string? nodeId,
        [FromQuery] int positionId,
        [FromBody] QcOrderLineUpdateDto changes)
    {
        var user = GetCurrentUser();

        // A line is addressed by charge, document number, node and position. An omitted nodeId is
        // sent to the repository as the empty string, never as null.
        var result = await qcOrderLinesService.UpdateAsync(
            chargeId, documentNumber, nodeId ?? string.Empty, positionId, changes, user);

        // The result is serialized with PascalCase property names rather than the default JSON
        // options.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
