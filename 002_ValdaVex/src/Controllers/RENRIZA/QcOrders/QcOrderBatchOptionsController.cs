/*
 * Exposes HTTP endpoints over a QC order's batches: the batch options for a document entry,
 * blocking or releasing batches by distribution number, and reading or updating one batch by its
 * absolute entry. Each action passes its query, route and body values straight to the injected
 * repository and wraps whatever comes back in a JsonResult with PascalCase naming. Reads need View
 * permission on qc-orders from the class attribute, while block, release and update add an Add
 * requirement on top of it.
 */
using ValdaVex.Infrastructure.Errors;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcOrder.QcOrderBatchOption;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcOrders;

/// <summary>
/// [ApiController] makes model-binding failures on these actions answer 400 before the action body
/// runs.
/// </summary>
[ApiController]
[Route("api/renriza/QcOrders")]
[Tags("QC Orders")]
[RequirePermission("qc-orders", AccessLevel.View)]
public class QcOrderBatchOptionsController : ControllerBase
{
    private readonly IQcOrderBatchOptionsRepository qcOrderBatchOptionsService;
    public QcOrderBatchOptionsController(IQcOrderBatchOptionsRepository qcOrderBatchOptionsService)
        => this.qcOrderBatchOptionsService = qcOrderBatchOptionsService;

    [HttpGet("batch-options")]
    [ProducesResponseType(typeof(List<QcOrderBatchOptionDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult?> Get([FromQuery] int docEntry)
    {
        var name = await qcOrderBatchOptionsService.GetAsync(docEntry);
        return new JsonResult(name, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("batches/block")]
    [RequirePermission("qc-orders", AccessLevel.Add)]
    [ProducesResponseType(typeof(QcOrderBatchStatusResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult?> Block([FromQuery] int docEntry, [FromBody] QcOrderBatchStatusRequestDto request)
    {
        // Block and Release share SetBlockedAsync and differ only in the flag, true here and false
        // in Release, so both act on the same DistNumbers list from the request body.
        var result = await qcOrderBatchOptionsService.SetBlockedAsync(docEntry, request.DistNumbers, true);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("batches/release")]
    [RequirePermission("qc-orders", AccessLevel.Add)]
    [ProducesResponseType(typeof(QcOrderBatchStatusResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult?> Release([FromQuery] int docEntry, [FromBody] QcOrderBatchStatusRequestDto request)
    {
        var result = await qcOrderBatchOptionsService.SetBlockedAsync(docEntry, request.DistNumbers, false);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// The :int constraint means a non-numeric absEntry does not match this route at all, while
    /// docEntry still comes from the query string.
    /// </summary>
    [HttpGet("batches/{absEntry:int}")]
    [ProducesResponseType(typeof(QcOrderBatchDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult?> GetBatch([FromQuery] int docEntry, [FromRoute] int absEntry)
    {
        var list = await qcOrderBatchOptionsService.GetBatchAsync(docEntry, absEntry);
        return new JsonResult(list, RenrizaJsonOptions.PascalCase);
    }

    [HttpPut("batches/{absEntry:int}")]
    [RequirePermission("qc-orders", AccessLevel.Add)]
    [ProducesResponseType(typeof(QcOrderBatchDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult?> PutBatch([FromQuery] int docEntry, [FromRoute] int absEntry, [FromBody] QcOrderBatchDto dto)
    {
        // The body dto is passed on unchanged, and the response carries whatever the repository
        // returns for the updated batch.
        var list = await qcOrderBatchOptionsService.UpdateBatchAsync(docEntry, absEntry, dto);
        return new JsonResult(list, RenrizaJsonOptions.PascalCase);
    }
}
