/*
 * Creates QC orders and samples over HTTP: from one batch, for the blocked batches in a single
 * on-demand run, manually from a request, or as a new sample on an existing order. Every action
 * needs Add permission on qc-orders from the class attribute, resolves the acting user from the
 * UserCode claim, and passes it with the request data to the injected creation repository. Results
 * go back as PascalCase JSON.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Errors;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcOrders;

[ApiController]
[Route("api/renriza/QcOrders")]
[Tags("QC Orders")]
[RequirePermission("qc-orders", AccessLevel.Add)]
public class QcOrderCreationController : ControllerBase
{
    private readonly IQcOrderCreationRepository qcOrderCreationService;

    public QcOrderCreationController(IQcOrderCreationRepository qcOrderCreationService)
        => this.qcOrderCreationService = qcOrderCreationService;

    // ─── CREATE FROM BATCH (POST /from-batch) ───
    [HttpPost("from-batch")]
    [ProducesResponseType(typeof(QcOrderFromBatchResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> CreateFromBatch([FromBody] QcOrderFromBatchRequestDto request)
    {
        // The UserCode claim names the acting user; when the principal lacks it, the work is
        // recorded under the literal "System". The same fallback is repeated in each action below.
        var currentUser = User.FindFirst("UserCode")?.Value ?? "System";
        var result = await qcOrderCreationService.CreateFromBatchAsync(request, currentUser);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    // ─── AUTO-CREATE FOR BLOCKED BATCHES (POST /from-blocked-batches) ───
    /// <summary>
    /// On-demand run that creates QC orders for blocked batches; failures are
    /// reported with their classified error message.
    /// </summary>
    [HttpPost("from-blocked-batches")]
    [ProducesResponseType(typeof(QcOrdersFromBlockedBatchesResultDto), StatusCodes.Status200OK)]
    public async Task<ActionResult> CreateForBlockedBatches()
    {
        var currentUser = User.FindFirst("UserCode")?.Value ?? "System";

        // The classifier is built with the error messages ApiErrorMessages.For picks for this
        // HttpContext, and the lambda passed below lets the repository turn a caught exception
        // into that classified message for its result rather than failing the whole request.
        var classifier = new ExceptionClassifier(ApiErrorMessages.For(HttpContext));
        var result = await qcOrderCreationService.CreateForBlockedBatchesAsync(
            currentUser,
            exception => classifier.Classify(exception).Message);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    // ─── CREATE MANUAL (POST /manual) ───
    [HttpPost("manual")]
    [ProducesResponseType(typeof(QcOrderFromBatchResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> CreateManual([FromBody] QcOrderManualRequestDto request)
    {
        var currentUser = User.FindFirst("UserCode")?.Value ?? "System";
        var result = await qcOrderCreationService.CreateManualAsync(request, currentUser);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    // ─── ADD SAMPLE (POST /samples) ───
    /// <summary>
    /// Creates one QC sample for the given order and returns it.
    /// </summary>
    [HttpPost("samples")]
    [ProducesResponseType(typeof(QcSampleCreatedDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> AddSample([FromQuery] string chargeId, [FromQuery] int documentNumber)
    {
        // chargeId and documentNumber together identify the order the sample is added to; both
        // come from the query string, and nothing is read from the body.
        var currentUser = User.FindFirst("UserCode")?.Value ?? "System";
        var created = await qcOrderCreationService.AddSampleAsync(chargeId, documentNumber, currentUser);
        return new JsonResult(created, RenrizaJsonOptions.PascalCase);
    }
}
