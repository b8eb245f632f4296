/*
 * Exposes QC order lines through a queryable listing and two update endpoints, with no action for
 * create, single read or delete. A line is addressed by chargeId, documentNumber, an optional
 * nodeId and positionId, and a missing nodeId becomes an empty string before the repository sees
 * it. UpdateByKey sends a QcOrderLineUpdateDto to UpdateAsync. UpdateDefinition sends a
 * QcOrderLineDefinitionDto to UpdateDefinitionAsync on the separate by-key/definition route. Both
 * pass the current user and return the updated line.
 */
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Query;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.QcOrderLines;

/// <summary>
/// This permission applies to every action, and both PUT actions add a second one at
/// AccessLevel.Update.
/// </summary>
[Route("api/renriza/QcOrderLines")]
[Tags("QC Order Lines")]
[RequirePermission("qc-orders")]
public class QcOrderLinesController : BaseODataController
{
    private readonly IQcOrderLinesRepository qcOrderLinesService;

    public QcOrderLinesController(IQcOrderLinesRepository qcOrderLinesService)
    {
        this.qcOrderLinesService = qcOrderLinesService;
    }

    // GET: api/renriza/QcOrderLines
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcOrderLineDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<QcOrderLineDto>> Get()
    {
        // The repository's queryable is passed to Ok without being run here.
        return Ok(qcOrderLinesService.Get());
    }

    // PUT: api/renriza/QcOrderLines/by-key?chargeId=...&documentNumber=...&nodeId=...&positionId=...
    [HttpPut("by-key")]
    [RequirePermission("qc-orders", AccessLevel.Update)]
    [ProducesResponseType(typeof(QcOrderLineDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> UpdateByKey(
        [FromQuery] string chargeId,
        [FromQuery] int documentNumber,
        [FromQuery] string? nodeId,
        [FromQuery] int positionId,
        [FromBody] QcOrderLineUpdateDto changes)
    {
        var currentUser = GetCurrentUser();
        // For example, ?chargeId=C&documentNumber=7&positionId=2 with no nodeId calls
        // UpdateAsync("C", 7, "", 2, changes, user).
        var updated = await qcOrderLinesService.UpdateAsync(chargeId, documentNumber, nodeId ?? string.Empty, positionId, changes, currentUser);
        // The result is serialised with RenrizaJsonOptions.PascalCase rather than through OData
        // formatting, so property names keep their PascalCase form.
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    // PUT: api/renriza/QcOrderLines/by-key/definition?chargeId=...&documentNumber=...&nodeId=...&positionId=...
    [HttpPut("by-key/definition")]
    [RequirePermission("qc-orders", AccessLevel.Update)]
    [ProducesResponseType(typeof(QcOrderLineDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> UpdateDefinition(
        [FromQuery] string chargeId,
        [FromQuery] int documentNumber,
        [FromQuery] string? nodeId,
        [FromQuery] int positionId,
        [FromBody] QcOrderLineDefinitionDto definition)
    {
        var currentUser = GetCurrentUser();
        // The key is handled the same way as in UpdateByKey, but the body is the definition type.
        // A 409 response is declared only for this route, and this controller does not produce it
        // itself.
        var updated = await qcOrderLinesService.UpdateDefinitionAsync(chargeId, documentNumber, nodeId ?? string.Empty, positionId, definition, currentUser);
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }
}
