/*
 * Exposes batch and serial-number traceability in three steps. It finds the start lines for an
 * item and its batch or serial number, runs the trace from a posted request, and lists the header
 * documents of one line. Access needs read level on the "batch-tracing" permission. Each action
 * forwards its inputs unchanged to the repository and writes the result as a JsonResult with
 * RenrizaJsonOptions.PascalCase, so all three responses use those options rather than the
 * application's default output settings.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Errors;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.BatchTracing;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.BatchTracing;

/// <summary>Batch (Partidas) and Serial-number (Números de serie) traceability.</summary>
[ApiController]
[Route("api/views/batch-tracing")]
[Tags("Batch Tracing")]
[RequirePermission("batch-tracing", AccessLevel.Read)]
public class BatchTracingController : BaseViewController
{
    private readonly IBatchTracingRepository batchTracingService;

    public BatchTracingController(IBatchTracingRepository batchTracingService)
    {
        this.batchTracingService = batchTracingService;
    }

    /// <summary>Guided step to pick the start batch/serial lines for a trace.</summary>
    [HttpGet("start")]
    [ProducesResponseType(typeof(IReadOnlyList<BatchTraceStartDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> GetStartCandidates(
        [FromQuery] string itemCode,
        [FromQuery] string distNumber,
        CancellationToken cancellationToken = default)
    {
        // Both values go to the repository exactly as bound, with no checks in this action.
        var result = await batchTracingService.FindStartCandidatesAsync(itemCode, distNumber, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Run the trace: flat table, tree view, and export payload are all the <see cref="BatchTraceResultDto"/>.</summary>
    [HttpPost]
    [ProducesResponseType(typeof(BatchTraceResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> Trace(
        [FromBody] BatchTraceRequestDto request,
        CancellationToken cancellationToken = default)
    {
        var result = await batchTracingService.TraceAsync(request, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Header documents of a batch/serial line.</summary>
    [HttpGet("documents")]
    [ProducesResponseType(typeof(IReadOnlyList<BatchTraceDocumentDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> GetDocuments(
        [FromQuery] string itemCode,
        [FromQuery] int? sysNumber,
        [FromQuery] string distNumber,
        [FromQuery] bool isSerial = false,
        CancellationToken cancellationToken = default)
    {
        // sysNumber stays null when absent, and isSerial passes false unless the query sets it.
        var result = await batchTracingService.GetDocumentsAsync(
            itemCode, sysNumber, distNumber, isSerial, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
