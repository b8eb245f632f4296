/*
 * Exposes the HTTP API for work order positions, each addressed by a document entry and a line
 * number. Most actions forward their route, query or body values to the injected positions
 * repository, adding the current user and cancellation token where they take them. They return the
 * repository's result, mostly as PascalCase JSON. The single-position read does work of its own:
 * it queries the repository's IQueryable, then fills in the decoded document entries and the
 * project task number. Create, update, delete, close, reopen, copy and the clear and refresh
 * actions need Write on work-order-positions, while the rest need only Read.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Exceptions;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderPositions;

/// <summary>
/// The class-level Read permission covers every action, and the actions that write add their own
/// Write attribute; Print restates Read explicitly.
/// </summary>
[Route("api/renriza/WorkOrderPositions")]
[Tags("Work Order Positions")]
[RequirePermission("work-order-positions", AccessLevel.Read)]
public class WorkOrderPositionsController : BaseODataController
{
    private readonly IWorkOrderPositionsRepository workOrderPositionsService;

    public WorkOrderPositionsController(IWorkOrderPositionsRepository workOrderPositionsService)
    {
        this.workOrderPositionsService = workOrderPositionsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderPositionDto>), 200)]
    public ActionResult<IQueryable<WorkOrderPositionDto>> Get()
    {
        // The list goes through Ok rather than the PascalCase JsonResult used elsewhere, so the
        // app's default output formatters and their casing serialize it.
        return Ok(workOrderPositionsService.Get());
    }

    [HttpGet("{keyDocEntry}/{keyLineNumber}")]
    [ProducesResponseType(typeof(WorkOrderPositionDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderPositionDto>> Get([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber)
    {
        // AsNoTracking keeps the DTO out of the change tracker, so the fields set below only shape
        // the response. Filtering on both key parts yields the first matching row, or null.
        var workOrderPosition = workOrderPositionsService
            .Get()
            .AsNoTracking()
            .Where(x => x.DocEntry == keyDocEntry && x.LineNumber == keyLineNumber)
            .FirstOrDefault();

        // This check runs before the enrichment below, which dereferences the position. The
        // not-found response names both key values, for example DocEntry 12 and LineNumber 3.
        if (workOrderPosition == null)
        {
            return RENRIZANotFound("Work Order Position",
                ("DocEntry", (object)keyDocEntry), ("LineNumber", (object)keyLineNumber));
        }

        // The codec decodes the Documents value into the DocumentEntries list that the client
        // reads.
        workOrderPosition.DocumentEntries = WorkOrderPositionDocumentsCodec.Parse(workOrderPosition.Documents);
        // A second awaited repository call resolves this from ProjectTaskUid, after the query
        // above has finished.
        workOrderPosition.ProjectTask = await workOrderPositionsService.GetTaskNumberAsync(workOrderPosition.ProjectTaskUid);

        return new JsonResult(workOrderPosition, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("{keyDocEntry}/{keyLineNumber}/journal")]
    [ProducesResponseType(typeof(List<WorkOrderPositionJournalDto>), 200)]
    public async Task<ActionResult<List<WorkOrderPositionJournalDto>>> GetJournal(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber)
    {
        var result = await workOrderPositionsService.GetJournalAsync(keyDocEntry, keyLineNumber);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// This uses POST but only asks the repository for a prefilled position DTO for document
    /// docEntry. It has no Write requirement, so Read-level users can call it.
    /// </summary>
    [HttpPost("{docEntry}/create-defaults")]
    [ProducesResponseType(typeof(WorkOrderPositionDto), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetCreateDefaults(
        [FromRoute] int docEntry,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.GetCreateDefaultsAsync(docEntry, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Takes the client's partly filled DTO and returns the repository's version with item-based
    /// defaults applied. Like create-defaults, it needs only Read.
    /// </summary>
    [HttpPost("item-defaults")]
    [ProducesResponseType(typeof(WorkOrderPositionDto), 200)]
    public async Task<IActionResult> ApplyItemDefaults(
        [FromBody] WorkOrderPositionDto dto,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.ApplyItemDefaultsAsync(dto, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// The repository computes only the number. The controller wraps it in a DTO, so the response
    /// is an object with a Quantity property rather than a bare decimal.
    /// </summary>
    [HttpGet("cut-off-quantity")]
    [ProducesResponseType(typeof(WorkOrderPositionCutOffQuantityDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetCutOffQuantity(
        [FromQuery] string itemCode,
        [FromQuery] decimal quantity,
        CancellationToken cancellationToken = default)
    {
        var cutOffQuantity = await workOrderPositionsService.CalculateCutOffQuantityAsync(itemCode, quantity, cancellationToken);
        return new JsonResult(new WorkOrderPositionCutOffQuantityDto { Quantity = cutOffQuantity }, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("{docEntry}")]
    [RequirePermission("work-order-positions", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), 201)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderPositionDto>> Post(
        [FromRoute] int docEntry,
        [FromBody] WorkOrderPositionDto dto,
        CancellationToken cancellationToken = default)
    {
        // The current user is resolved from the request and passed along with the parent document
        // entry and the body DTO.
        var result = await workOrderPositionsService.CreateAsync(docEntry, dto, GetCurrentUser(), cancellationToken);
        // Setting StatusCode on the JsonResult gives 201 Created while keeping PascalCase output;
        // no Location header is added.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    [HttpPut("{keyDocEntry}/{keyLineNumber}")]
    [RequirePermission("work-order-positions", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), 200)]
    [ProducesResponseType(502)]
    public async Task<ActionResult<WorkOrderPositionDto>> Put(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromBody] WorkOrderPositionDto dto)
    {
        // The update receives the current user from the request together with both keys and the
        // body DTO.
        var user = GetCurrentUser();
        var result = await workOrderPositionsService.UpdateAsync(keyDocEntry, keyLineNumber, dto, user);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// This Read-level pre-check uses the same route keys as Delete and returns the repository's
    /// verdict as a DTO.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/can-delete")]
    [ProducesResponseType(typeof(WorkOrderPositionDeleteCheckDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderPositionDeleteCheckDto>> CanDelete(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.CanDeleteAsync(keyDocEntry, keyLineNumber, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("{keyDocEntry}/{keyLineNumber}")]
    [RequirePermission("work-order-positions", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> Delete(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        await workOrderPositionsService.DeleteAsync(
            keyDocEntry,
            keyLineNumber,
            GetCurrentUser(),
            cancellationToken);

        // Returns 204 with no body once the repository call finishes without throwing.
        return NoContent();
    }

    [HttpPost("{keyDocEntry}/{keyLineNumber}/close")]
    [RequirePermission("work-order-positions", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderPositionDto>> Close(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.CloseAsync(
            keyDocEntry,
            keyLineNumber,
            GetCurrentUser(),
            cancellationToken);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("{keyDocEntry}/{keyLineNumber}/reopen")]
    [RequirePermission("work-order-positions", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderPositionDto>> Reopen(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromQuery] bool resetBomAndRouting = true,
        CancellationToken cancellationToken = default)
    {
        // When the resetBomAndRouting query parameter is omitted, it defaults to true, so a plain
        // POST to reopen passes true to the repository.
        var result = await workOrderPositionsService.ReopenAsync(
            keyDocEntry,
            keyLineNumber,
            resetBomAndRouting,
            GetCurrentUser(),
            cancellationToken);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("{keyDocEntry}/{keyLineNumber}/clear-wip-account")]
    [RequirePermission("work-order-positions", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<WorkOrderPositionDto>> ClearWipAccount(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        // Like refresh-assembly-quantity below, this takes no user; only the route keys and the
        // token reach the repository.
        var result = await workOrderPositionsService.ClearWipAccountAsync(
            keyDocEntry,
            keyLineNumber,
            cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("{keyDocEntry}/{keyLineNumber}/refresh-assembly-quantity")]
    [RequirePermission("work-order-positions", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<WorkOrderPositionDto>> RefreshAssemblyQuantity(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.RefreshAssemblyQuantityAsync(
            keyDocEntry,
            keyLineNumber,
            cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("{keyDocEntry}/{keyLineNumber}/print")]
    [RequirePermission("work-order-positions", AccessLevel.Read)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderPositionDto>> Print(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromQuery] string outputType = "preview",
        [FromQuery] bool setPrintFlag = true,
        CancellationToken cancellationToken = default)
    {
        // Validation happens here so that only these two literal, case-sensitive values reach the
        // repository. For example, outputType=Print fails with 400.
        if (outputType != "preview" && outputType != "print")
        {
            return BadRequest("outputType must be either \"preview\" or \"print\".");
        }

        // The print flag is requested only when the caller asks for it and also holds Write, since
        // this action needs only Read. The && short-circuits, so claims are not read when
        // setPrintFlag is false. For example, a Read-only user with the default setPrintFlag=true
        // sends false.
        var result = await workOrderPositionsService.PrintAsync(
            keyDocEntry,
            keyLineNumber,
            outputType,
            "",
            setPrintFlag && CanModifyPositions(),
            cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("{keyDocEntry}/{keyLineNumber}/copy")]
    [RequirePermission("work-order-positions", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderPositionDto>> Copy(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.CopyAsync(
            keyDocEntry,
            keyLineNumber,
            GetCurrentUser(),
            cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Write access is worked out from claims at run time, because the attribute on Print only
    /// guarantees Read.
    /// </summary>
    private bool CanModifyPositions()
    {
        // A superuser claim grants access without looking at the per-area permission claim.
        if (User.HasClaim("IsSuperuser", "true"))
        {
            return true;
        }

        // Reads the work-order-positions permission claim; if the claim is missing, null is passed
        // to ParseCode. The parsed level must satisfy Write.
        return (User.FindFirst("Perm:work-order-positions")?.Value)
            .ParseCode()
            .Satisfies(AccessLevel.Write);
    }
}
