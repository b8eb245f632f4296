/*
 * Serves HTTP endpoints for work order positions, each addressed by a work order document entry
 * plus a line number, and hands nearly all work to the injected repository. Endpoints fall into
 * reads (the position list, one position, and its related lists), helpers that return filled-in
 * DTOs, checks ahead of delete, close or quantity change, and actions that change a position.
 * Except for the list query, results are written through a JsonResult with the PascalCase
 * serializer options. Actions that record who acted read the caller's name from GetCurrentUser and
 * pass it to the repository.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderPositions;

/// <summary>
/// Every action carries the class-level read requirement on "work-order-positions"; actions that
/// change data add an Update requirement on the same key, and some reads add requirements on other
/// keys. CanModifyPositions at the end checks that same key for full control.
/// </summary>
[Tags("Work Order Positions")]
[Route("api/renriza/WorkOrderPositions")]
[RequirePermission("work-order-positions", AccessLevel.Read)]
public class WorkOrderPositionsController : BaseODataController
{
    /// <summary>
    /// The controller's only dependency. Each action forwards to it, so results, validation and
    /// error codes come from the repository rather than from this class.
    /// </summary>
    private readonly IWorkOrderPositionsRepository workOrderPositionsService;
    
    /// <summary>
    /// The repository arrives through constructor injection and is stored unchanged.
    /// </summary>
    public WorkOrderPositionsController(
        IWorkOrderPositionsRepository workOrderPositionsService)
    {
        this.workOrderPositionsService = workOrderPositionsService;
    }
    
    /// <summary>
    /// Returns the repository's IQueryable without running it. The query runs only when the
    /// response pipeline enumerates it. Wrapping it in Ok means the default output formatting
    /// applies here, not the PascalCase options used by the other actions.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderPositionDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<WorkOrderPositionDto>> Get()
    {
        return Ok(workOrderPositionsService.Get());
    }
    
    /// <summary>
    /// Both route segments must parse as int, or the route does not match. The concurrency
    /// attribute names the same table, key route values and included table as the one on Put, so a
    /// read and a later update refer to the same records.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}")]
    [OptimisticConcurrency("BEAS_FTPOS", "keyDocEntry", "keyLineNumber", Including = ["BEAS_FTPOS_PARAMETER"])]
    [ProducesResponseType(typeof(WorkOrderPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderPositionDto>> Get(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber)
    {
        // The same query source serves the list endpoint; here it is narrowed to one position.
        var query = workOrderPositionsService.Get();
        
        // AsNoTracking means the assignments made below change only this in-memory object.
        // FirstOrDefault runs the query synchronously and takes the first row matching both key
        // parts, or null when none does.
        var workOrderPosition = query
            .AsNoTracking()
            .Where(x => x.DocEntry == keyDocEntry && x.LineNumber == keyLineNumber)
            .FirstOrDefault();
        
        // A missing position returns the not-found result, built from a resource code and both key
        // parts, before any enrichment is tried.
        if (workOrderPosition == null)
        {
            return RENRIZANotFound("WORK_ORDER_POSITION", keyDocEntry, keyLineNumber);
        }
        
        // The raw Documents value is parsed into DocumentEntries. This must come after the null
        // check, because it reads a property of the loaded position.
        workOrderPosition.DocumentEntries = BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition.WorkOrderPositionDocumentsCodec.Parse(workOrderPosition.Documents);
        // A second, awaited repository call resolves the task number from ProjectTaskUid. The
        // response therefore carries a value that the base query did not load.
        workOrderPosition.ProjectTask = await workOrderPositionsService.GetTaskNumberAsync(workOrderPosition.ProjectTaskUid);
        
        return new JsonResult(workOrderPosition, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// The two optional query values are passed through as they are; null means the caller gave
    /// none. Any filtering they cause happens in the repository. No permission beyond the
    /// class-level read is required.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/journal")]
    [ProducesResponseType(typeof(List<WorkOrderPositionJournalDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<WorkOrderPositionJournalDto>>> GetJournal(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromQuery] int? calcHeaderId = null,
        [FromQuery] int? calcNrId = null,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.GetJournalAsync(keyDocEntry, keyLineNumber, calcHeaderId, calcNrId, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// Both attributes are declared, so reading movements involves both the goods-receipts and the
    /// goods-issues read permissions as well as the class-level one.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/goods-movements")]
    [RequirePermission("goods-receipts", AccessLevel.Read)]
    [RequirePermission("goods-issues", AccessLevel.Read)]
    [ProducesResponseType(typeof(List<WorkOrderPositionGoodsMovementDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<WorkOrderPositionGoodsMovementDto>>> GetGoodsMovements(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.GetGoodsMovementsAsync(keyDocEntry, keyLineNumber, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// Needs the beas-journals read permission in addition to the class-level read. The list comes
    /// straight from the repository for both key parts.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/beas-journal")]
    [RequirePermission("beas-journals", AccessLevel.Read)]
    [ProducesResponseType(typeof(List<WorkOrderPositionBeasJournalDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<WorkOrderPositionBeasJournalDto>>> GetBeasJournal(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.GetBeasJournalAsync(keyDocEntry, keyLineNumber, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// Only the class-level read permission applies. The repository's list is returned unchanged.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/serial-reservations")]
    [ProducesResponseType(typeof(List<WorkOrderPositionSerialReservationDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<WorkOrderPositionSerialReservationDto>>> GetSerialReservations(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.GetSerialReservationsAsync(keyDocEntry, keyLineNumber, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// Needs the reservation-lines read permission as well as the class-level read.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/demands")]
    [RequirePermission("reservation-lines", AccessLevel.Read)]
    [ProducesResponseType(typeof(List<WorkOrderPositionDemandDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<WorkOrderPositionDemandDto>>> GetDemands(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.GetDemandsAsync(keyDocEntry, keyLineNumber, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// Needs the purchase-orders read permission as well as the class-level read.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/purchases")]
    [RequirePermission("purchase-orders", AccessLevel.Read)]
    [ProducesResponseType(typeof(List<WorkOrderPositionPurchaseDocumentDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<WorkOrderPositionPurchaseDocumentDto>>> GetPurchases(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.GetPurchasesAsync(keyDocEntry, keyLineNumber, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// Although mapped to POST, this action only returns the repository's result and needs just
    /// read permission. The route carries the work order's docEntry and no line number. A 404 is
    /// declared for it.
    /// </summary>
    [HttpPost("{docEntry}/create-defaults")]
    [ProducesResponseType(typeof(WorkOrderPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetCreateDefaults(
        [FromRoute] int docEntry,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.GetCreateDefaultsAsync(docEntry, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// Sends the caller's DTO to the repository and returns whatever DTO comes back. Only the
    /// class-level read permission applies.
    /// </summary>
    [HttpPost("item-defaults")]
    [ProducesResponseType(typeof(WorkOrderPositionDto), StatusCodes.Status200OK)]
    public async Task<IActionResult> ApplyItemDefaults(
        [FromBody] WorkOrderPositionDto dto,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.ApplyItemDefaultsAsync(dto, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// Works like ApplyItemDefaults but calls the repository's quantity-defaults method. The
    /// returned DTO replaces the one sent.
    /// </summary>
    [HttpPost("quantity-defaults")]
    [ProducesResponseType(typeof(WorkOrderPositionDto), StatusCodes.Status200OK)]
    public async Task<IActionResult> ApplyQuantityDefaults(
        [FromBody] WorkOrderPositionDto dto,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.ApplyQuantityDefaultsAsync(dto, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// itemCode and quantity come from the query string. The decimal the repository computes is
    /// wrapped in a WorkOrderPositionCutOffQuantityDto as its Quantity. Any 400 or 404 comes from
    /// the repository, since this action adds no checks.
    /// </summary>
    [HttpGet("cut-off-quantity")]
    [ProducesResponseType(typeof(WorkOrderPositionCutOffQuantityDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetCutOffQuantity(
        [FromQuery] string itemCode,
        [FromQuery] decimal quantity,
        CancellationToken cancellationToken = default)
    {
        var cutOffQuantity = await workOrderPositionsService.CalculateCutOffQuantityAsync(itemCode, quantity, cancellationToken);
        return new JsonResult(new WorkOrderPositionCutOffQuantityDto { Quantity = cutOffQuantity }, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// Creates a position under the work order given by docEntry; the new line's key comes from the
    /// repository's result. Setting StatusCode on the JsonResult yields 201 without a Location
    /// header, which CreatedAtAction would add.
    /// </summary>
    [HttpPost("{docEntry}")]
    [RequirePermission("work-order-positions", AccessLevel.Update)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderPositionDto>> Post(
        [FromRoute] int docEntry,
        [FromBody] WorkOrderPositionDto dto,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.CreateAsync(docEntry, dto, GetCurrentUser(), cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase)
        {
            StatusCode = StatusCodes.Status201Created
        };
    }
    
    /// <summary>
    /// The route key and the body DTO are passed separately, so the target row comes from the URL.
    /// The declared 409 and 502 come from the concurrency attribute or the repository, not from
    /// this method.
    /// </summary>
    [HttpPut("{keyDocEntry}/{keyLineNumber}")]
    [RequirePermission("work-order-positions", AccessLevel.Update)]
    [OptimisticConcurrency("BEAS_FTPOS", "keyDocEntry", "keyLineNumber", Including = ["BEAS_FTPOS_PARAMETER"])]
    [ProducesResponseType(typeof(WorkOrderPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<ActionResult<WorkOrderPositionDto>> Put(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromBody] WorkOrderPositionDto dto)
    {
        // The caller's name is read once and passed to the repository as the acting user.
        var userName = GetCurrentUser();
        var result = await workOrderPositionsService.UpdateAsync(keyDocEntry, keyLineNumber, dto, userName);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// A read-only check under read permission. The Delete action below requires Update, so a
    /// caller may be able to check without being able to delete.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/can-delete")]
    [ProducesResponseType(typeof(WorkOrderPositionDeleteCheckDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderPositionDeleteCheckDto>> CanDelete(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.CanDeleteAsync(keyDocEntry, keyLineNumber, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// Returns 204 with no body once the repository call completes. A 404 or 409 can only come from
    /// the repository.
    /// </summary>
    [HttpDelete("{keyDocEntry}/{keyLineNumber}")]
    [RequirePermission("work-order-positions", AccessLevel.Update)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<IActionResult> Delete(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        await workOrderPositionsService.DeleteAsync(keyDocEntry, keyLineNumber, GetCurrentUser(), cancellationToken);
        return NoContent();
    }
    
    /// <summary>
    /// Gives the close check result without changing anything. Close below is the action that acts
    /// on it.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/can-close")]
    [RequirePermission("work-order-positions", AccessLevel.Read)]
    [ProducesResponseType(typeof(WorkOrderPositionCloseCheckDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderPositionCloseCheckDto>> CanClose(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.CanCloseAsync(keyDocEntry, keyLineNumber, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// Only the route key is sent; the quantity being considered is not part of this request.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/quantity-change-check")]
    [RequirePermission("work-order-positions", AccessLevel.Read)]
    [ProducesResponseType(typeof(WorkOrderPositionQuantityChangeCheckDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderPositionQuantityChangeCheckDto>> CheckQuantityChange(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.CheckQuantityChangeAsync(keyDocEntry, keyLineNumber, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// closeSubAssemblies defaults to false when the query string leaves it out.
    /// </summary>
    [HttpPost("{keyDocEntry}/{keyLineNumber}/close")]
    [RequirePermission("work-order-positions", AccessLevel.Update)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<WorkOrderPositionDto>> Close(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromQuery] bool closeSubAssemblies = false,
        CancellationToken cancellationToken = default)
    {
        // Argument order here puts the user before the flag. Reopen puts its flag before the user,
        // so the two calls are not interchangeable.
        var result = await workOrderPositionsService.CloseAsync(keyDocEntry, keyLineNumber, GetCurrentUser(), closeSubAssemblies, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// resetBomAndRouting defaults to true, so a bare reopen request asks for the reset.
    /// </summary>
    [HttpPost("{keyDocEntry}/{keyLineNumber}/reopen")]
    [RequirePermission("work-order-positions", AccessLevel.Update)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderPositionDto>> Reopen(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromQuery] bool resetBomAndRouting = true,
        CancellationToken cancellationToken = default)
    {
        // The flag comes before the current user here, unlike in Close.
        var result = await workOrderPositionsService.ReopenAsync(keyDocEntry, keyLineNumber, resetBomAndRouting, GetCurrentUser(), cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// No user name is passed to the repository for this action, unlike Close or Delete.
    /// </summary>
    [HttpPost("{keyDocEntry}/{keyLineNumber}/clear-wip-account")]
    [RequirePermission("work-order-positions", AccessLevel.Update)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<ActionResult<WorkOrderPositionDto>> ClearWipAccount(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        // The repository returns the position DTO after the call.
        var result = await workOrderPositionsService.ClearWipAccountAsync(keyDocEntry, keyLineNumber, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// Like ClearWipAccount, it passes only the key and token and returns the repository's DTO.
    /// </summary>
    [HttpPost("{keyDocEntry}/{keyLineNumber}/refresh-assembly-quantity")]
    [RequirePermission("work-order-positions", AccessLevel.Update)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<WorkOrderPositionDto>> RefreshAssemblyQuantity(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.RefreshAssemblyQuantityAsync(keyDocEntry, keyLineNumber, cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// Needs only read permission, even though it may set a print flag. Whether the flag is set is
    /// limited below by CanModifyPositions.
    /// </summary>
    [HttpPost("{keyDocEntry}/{keyLineNumber}/print")]
    [RequirePermission("work-order-positions", AccessLevel.Read)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderPositionDto>> Print(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromQuery] string outputType = "preview",
        [FromQuery] bool setPrintFlag = true,
        CancellationToken cancellationToken = default)
    {
        // Only the exact strings "preview" and "print" pass; the comparison is case-sensitive, so
        // "Print" throws. The request is rejected before the repository is called.
        if (outputType is not ("preview" or "print"))
        {
            throw new ArgumentException("outputType must be either \"preview\" or \"print\".");
        }

        // The printer argument is always an empty string. The flag is set only if the caller asked
        // for it and has full control: a request with setPrintFlag=true from a read-only user
        // passes false. When setPrintFlag is false, short-circuiting skips the permission lookup.
        var result = await workOrderPositionsService.PrintAsync(keyDocEntry, keyLineNumber, outputType, printer: "", setPrintFlag && CanModifyPositions(), cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
    
    /// <summary>
    /// The current user is passed along, and the repository's result is returned as the response.
    /// </summary>
    [HttpPost("{keyDocEntry}/{keyLineNumber}/copy")]
    [RequirePermission("work-order-positions", AccessLevel.Update)]
    [ProducesResponseType(typeof(WorkOrderPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderPositionDto>> Copy(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        var result = await workOrderPositionsService.CopyAsync(keyDocEntry, keyLineNumber, GetCurrentUser(), cancellationToken);
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Checks full control on the "work-order-positions" key for the current user. Print is the
    /// only action that calls it.
    /// </summary>
    private bool CanModifyPositions()
    {
        return User.HasFullControl("work-order-positions");
    }
}
