/*
 * Serves work order endpoints under api/renriza/WorkOrders: listing, reading by integer DocEntry,
 * updating, creating from a sales order payload or as a bare header, copying, closing and
 * dispatching with pre-checks, managing the next document number and issuing material for a
 * position. Each action forwards route, query and body values to one of two injected repositories
 * and wraps the result. Material issue goes to the material-issue repository and everything else
 * goes to the work order repository. The class attribute requires View on "work-orders", and every
 * POST and PUT action except create-defaults additionally requires Edit. Several actions serialize
 * through JsonResult with PascalCase options instead of the default formatter.
 */
using System.Text.Json;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Exceptions;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemPurchasing;
using BeasBusiness.Models.Item.ItemSales;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Services.Interfaces.ODataQueryConfiguration;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrders;

[Route("api/renriza/WorkOrders")]
[Tags("Work Orders")]
[RequirePermission("work-orders", AccessLevel.View)]
public class WorkOrdersController : BaseODataController
{
    /// <summary>
    /// Serves every action except material issue; both repository fields are set once in the
    /// constructor.
    /// </summary>
    private readonly IWorkOrdersRepository workOrdersService;
    /// <summary>
    /// Used only by IssueMaterial.
    /// </summary>
    private readonly IWorkOrderMaterialIssueRepository workOrderMaterialIssueService;

    public WorkOrdersController(
        IWorkOrdersRepository workOrdersService,
        IWorkOrderMaterialIssueRepository workOrderMaterialIssueService)
    {
        this.workOrdersService = workOrdersService;
        this.workOrderMaterialIssueService = workOrderMaterialIssueService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<WorkOrderDto>> Get()
    {
        // Returned as IQueryable without enumeration here, so query composition runs after this
        // method returns.
        return Ok(this.workOrdersService.Get());
    }

    [HttpPost("create-defaults")]
    [ProducesResponseType(typeof(WorkOrderDto), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetCreateDefaults(CancellationToken cancellationToken = default)
    {
        var result = await this.workOrdersService.GetCreateDefaultsAsync(cancellationToken);
        // PropertyNamingPolicy = null keeps C# property names as declared, so a property DocEntry
        // is written as "DocEntry" rather than camelCase "docEntry"; although this action is a
        // POST, only the class-level View permission applies to it.
        return new JsonResult(result, new JsonSerializerOptions { PropertyNamingPolicy = null });
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(WorkOrderDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderDto>> Get([FromRoute] int key)
    {
        var result = await this.workOrdersService.GetByKeyAsync(key);

        if (result == null)
        {
            // Missing work orders are reported by DocEntry, e.g. key 42 yields a not-found naming
            // DocEntry 42.
            return RENRIZANotFound("WorkOrder", ("DocEntry", key));
        }

        return Ok(result);
    }

    [HttpPut("{key}")]
    [RequirePermission("work-orders", AccessLevel.Edit)]
    [ProducesResponseType(typeof(WorkOrderDto), StatusCodes.Status200OK)]
    [ProducesResponseType(502)]
    public async Task<ActionResult<WorkOrderDto>> Put(
        [FromRoute] int key,
        [FromBody] WorkOrderDto dto,
        [FromQuery] bool applyDeliveryDateToPositions = false)
    {
        var currentUser = GetCurrentUser();
        // The flag defaults to false when the query string omits it and is passed to the
        // repository unchanged, along with the caller's identity.
        var result = await this.workOrdersService.UpdateAsync(
            key,
            dto,
            currentUser,
            applyDeliveryDateToPositions);
        return Ok(result);
    }

    [HttpPost]
    [RequirePermission("work-orders", AccessLevel.Edit)]
    [ProducesResponseType(typeof(int), StatusCodes.Status201Created)]
    [ProducesResponseType(502)]
    public async Task<ActionResult<int>> Create(
        [FromBody] JsonElement payload,
        CancellationToken cancellationToken = default)
    {
        // The raw JSON body goes to the repository without deserialization or a current-user
        // lookup, and the returned id is sent with a 200 from Ok.
        var result = await this.workOrdersService.CreateFromSalesOrder(payload, cancellationToken);
        return Ok(result);
    }

    [HttpPost("header")]
    [RequirePermission("work-orders", AccessLevel.Edit)]
    [ProducesResponseType(typeof(int), StatusCodes.Status200OK)]
    public async Task<ActionResult<int>> CreateHeader(
        [FromBody] JsonElement payload,
        CancellationToken cancellationToken = default)
    {
        // Property matching ignores case, so "docentry" and "DocEntry" in the payload both bind to
        // the same dto property.
        var dto = JsonSerializer.Deserialize<WorkOrderDto>(
            payload.GetRawText(),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

        // Deserialize returns null when the body is the JSON literal null, and that is rejected
        // here as a bad request before any repository call.
        if (dto == null)
        {
            return BadRequest("Work order header payload is required.");
        }

        var currentUser = GetCurrentUser();
        var result = await this.workOrdersService.CreateHeaderAsync(dto, currentUser, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{key}/can-close")]
    [ProducesResponseType(typeof(WorkOrderCloseCheckDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderCloseCheckDto>> CanClose(
        [FromRoute] int key,
        CancellationToken cancellationToken = default)
    {
        // This only evaluates whether the order can be closed, so it needs nothing beyond View;
        // the result is written with PascalCase names.
        var result = await this.workOrdersService.CanCloseAsync(key, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("{key}/close")]
    [RequirePermission("work-orders", AccessLevel.Edit)]
    [ProducesResponseType(typeof(WorkOrderDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<WorkOrderDto>> Close(
        [FromRoute] int key,
        [FromQuery] bool force = false,
        CancellationToken cancellationToken = default)
    {
        // force is false unless the query string sets it, and it is handed to CloseAsync together
        // with the current user.
        var result = await this.workOrdersService.CloseAsync(
            key,
            this.GetCurrentUser(),
            force,
            cancellationToken);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("{key}/copy")]
    [RequirePermission("work-orders", AccessLevel.Edit)]
    [ProducesResponseType(typeof(int), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<int>> Copy([FromRoute] int key, CancellationToken cancellationToken = default)
    {
        // The copy is made under the current user's identity, and the int result is returned
        // as-is.
        var result = await this.workOrdersService.CopyAsync(key, this.GetCurrentUser(), cancellationToken);
        return Ok(result);
    }

    [HttpGet("next-document-number")]
    [ProducesResponseType(typeof(WorkOrderNextNumberDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<WorkOrderNextNumberDto>> GetNextDocumentNumber(CancellationToken cancellationToken = default)
    {
        // Read-only counterpart of the POST below, so it needs only View.
        var result = await this.workOrdersService.GetNextDocumentNumberAsync(cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("next-document-number")]
    [RequirePermission("work-orders", AccessLevel.Edit)]
    [ProducesResponseType(typeof(WorkOrderNextNumberDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<WorkOrderNextNumberDto>> SetNextDocumentNumber(
        [FromQuery] int number,
        CancellationToken cancellationToken = default)
    {
        // number comes from the query string; if it is absent it binds to 0 and is passed on like
        // any other value.
        var result = await this.workOrdersService.SetNextDocumentNumberAsync(number, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("{key}/can-dispatch")]
    [ProducesResponseType(typeof(WorkOrderDispatchCheckDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderDispatchCheckDto>> CanDispatch(
        [FromRoute] int key,
        CancellationToken cancellationToken = default)
    {
        // Dispatch pre-check, paired with the dispatch POST below in the same way as can-close is
        // paired with close.
        var result = await this.workOrdersService.CanDispatchAsync(key, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("{key}/dispatch")]
    [RequirePermission("work-orders", AccessLevel.Edit)]
    [ProducesResponseType(typeof(WorkOrderDispatchResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderDispatchResultDto>> Dispatch(
        [FromRoute] int key,
        CancellationToken cancellationToken = default)
    {
        // Dispatches under the current user's identity and returns the repository's result with
        // PascalCase names.
        var result = await this.workOrdersService.DispatchAsync(key, GetCurrentUser(), cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("{key}/positions/{lineNumber}/materials/{bomLineId}/issue")]
    [RequirePermission("work-orders", AccessLevel.Edit)]
    [ProducesResponseType(typeof(WorkOrderMaterialIssueResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderMaterialIssueResultDto>> IssueMaterial(
        [FromRoute] int key,
        [FromRoute] int lineNumber,
        [FromRoute] int bomLineId,
        [FromBody] WorkOrderMaterialIssueRequestDto request,
        CancellationToken cancellationToken = default)
    {
        // The three route segments locate the material: the work order key, the position
        // lineNumber and the bomLineId, e.g. .../WorkOrders/10/positions/2/materials/5/issue
        // targets bomLineId 5 of position 2 of order 10; unlike the other write actions, no
        // current user is passed.
        var result = await this.workOrderMaterialIssueService.IssueAsync(
            key,
            lineNumber,
            bomLineId,
            request,
            cancellationToken);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
