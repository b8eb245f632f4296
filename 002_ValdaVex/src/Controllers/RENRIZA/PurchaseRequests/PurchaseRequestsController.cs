/*
 * Serves purchase requests under api/renriza/PurchaseRequests with list, by-key, create, update
 * and delete actions. It adds lookups for suppliers, header defaults, sales persons, a request's
 * orders and last prices, plus a POST that builds a purchase document. Every action is a single
 * call on the injected IPurchaseRequestsRepository, and create and update take their own DTOs
 * rather than the read DTO. The lookup and document endpoints return JsonResult with
 * RenrizaJsonOptions.PascalCase, so they use those serializer options instead of the formatter
 * behind the Ok results.
 */
using System.Linq;
using ValdaVex.Controllers.RENRIZA;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models.PurchaseRequest;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.PurchaseRequests;


[Route("api/renriza/PurchaseRequests")]
[Microsoft.AspNetCore.Http.Tags("Purchase Requests")]
[RequirePermission("purchase-requests", BeasBusiness.Models.Permission.AccessLevel.ViewChanges)]
public class PurchaseRequestsController : BaseODataController
{
    private readonly IPurchaseRequestsRepository purchaseRequestsService;

    public PurchaseRequestsController(IPurchaseRequestsRepository purchaseRequestsService)
    {
        this.purchaseRequestsService = purchaseRequestsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<PurchaseRequestDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<PurchaseRequestDto>> Get()
    {
        return Ok(this.purchaseRequestsService.Get());
    }

    /// <summary>
    /// OptimisticConcurrency with BEAS_MRP_ORDER sits on this GET and on PUT only, so reading a
    /// request and later updating it pass through the same filter.
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_MRP_ORDER")]
    [ProducesResponseType(typeof(PurchaseRequestDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PurchaseRequestDto>> Get([FromRoute] int key)
    {
        PurchaseRequestDto? item = await this.purchaseRequestsService.GetByKeyAsync(key);
        if (item == null)
        {
            return RENRIZANotFound("PURCHASE_REQUEST", key);
        }
        
        return Ok(item);
    }

    [HttpPost]
    [RequirePermission("purchase-requests", BeasBusiness.Models.Permission.AccessLevel.ViewAndEditOwnChanges)]
    [ProducesResponseType(typeof(PurchaseRequestDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<PurchaseRequestDto>> Post([FromBody] PurchaseRequestCreateDto dto)
    {
        // Create takes a PurchaseRequestCreateDto but gets back the full PurchaseRequestDto, whose
        // Id feeds the Location header.
        PurchaseRequestDto created = await this.purchaseRequestsService.CreateAsync(dto, GetCurrentUser());
        // The Location path is a literal copy of the class route plus created.Id, so an Id of 15
        // gives api/renriza/PurchaseRequests/15. It must be edited by hand if the Route attribute
        // changes.
        return Created($"api/renriza/PurchaseRequests/{created.Id}", created);
    }

    [HttpPut("{key}")]
    [RequirePermission("purchase-requests", BeasBusiness.Models.Permission.AccessLevel.ViewAndEditOwnChanges)]
    [OptimisticConcurrency("BEAS_MRP_ORDER")]
    [ProducesResponseType(typeof(PurchaseRequestDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<PurchaseRequestDto>> Put([FromRoute] int key, [FromBody] PurchaseRequestUpdateDto dto)
    {
        // The route key and the PurchaseRequestUpdateDto go to UpdateAsync with the current user;
        // the controller checks neither against the other.
        PurchaseRequestDto updated = await this.purchaseRequestsService.UpdateAsync(key, dto, GetCurrentUser());
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("purchase-requests", BeasBusiness.Models.Permission.AccessLevel.ViewAndEditOwnChanges)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Delete([FromRoute] int key)
    {
        await this.purchaseRequestsService.DeleteAsync(key);
        return NoContent();
    }
        /// <summary>
        /// In route matching, literal segments such as suppliers outrank the {key} parameter, so
        /// GET suppliers reaches this action rather than the by-key Get.
        /// </summary>
        [HttpGet("suppliers")]
[ProducesResponseType(typeof(IReadOnlyList<PurchaseRequestSupplierDto>), StatusCodes.Status200OK)]
public async Task<IActionResult> GetSuppliers(
[FromQuery] string? requestedBy,
[FromQuery] bool includeClosed,
CancellationToken ct)
{
// requestedBy is a comma list: null becomes an empty string, pieces are trimmed and empty ones
// dropped. For example "a, b,, " yields ["a","b"], and a missing parameter yields an empty list.
var items = (requestedBy ?? "")
.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
.ToList();

// includeClosed is false when the query string leaves it out; the request's cancellation token is
// passed through.
var result = await purchaseRequestsService.GetSuppliersAsync(items, includeClosed, ct);
return new JsonResult(result, RenrizaJsonOptions.PascalCase);
}

[HttpGet("header-defaults")]
[ProducesResponseType(typeof(PurchaseRequestHeaderDefaultsDto), StatusCodes.Status200OK)]
public async Task<IActionResult> GetHeaderDefaults(
[FromQuery] string? cardCode,
[FromQuery] string? warehouseCode,
CancellationToken ct)
{
    // Both filters are optional and are forwarded unchanged, null included, with no validation in
    // the controller.
    var result = await purchaseRequestsService.GetHeaderDefaultsAsync(cardCode, warehouseCode, ct);
    return new JsonResult(result, RenrizaJsonOptions.PascalCase);
}


[HttpGet("sales-persons")]
[ProducesResponseType(typeof(IReadOnlyList<PurchaseRequestSalesPersonDto>), StatusCodes.Status200OK)]
public async Task<IActionResult> GetSalesPersons(CancellationToken ct)
{
var result = await this.purchaseRequestsService.GetSalesPersonsAsync(ct);
return new JsonResult(result, RenrizaJsonOptions.PascalCase);
}
[HttpGet("{key}/orders")]
[ProducesResponseType(typeof(IReadOnlyList<PurchaseRequestOrderLineDto>), StatusCodes.Status200OK)]
[ProducesResponseType(StatusCodes.Status404NotFound)]
public async Task<IActionResult> GetOrders([FromRoute] int key, CancellationToken ct)
{
// Unlike the by-key Get, nothing is checked for null here; the repository result goes straight
// into the JsonResult.
var result = await purchaseRequestsService.GetOrdersAsync(key, ct);
return new JsonResult(result, RenrizaJsonOptions.PascalCase);
}

[HttpGet("{key}/last-prices")]
[ProducesResponseType(typeof(IReadOnlyList<PurchaseRequestLastPriceDto>), StatusCodes.Status200OK)]
[ProducesResponseType(StatusCodes.Status404NotFound)]
public async Task<IActionResult> GetLastPrices([FromRoute] int key, CancellationToken ct)
{
// Same shape as GetOrders: the route key and cancellation token go to the repository, and its list
// is returned with PascalCase JSON.
var result = await purchaseRequestsService.GetLastPricesAsync(key, ct);
return new JsonResult(result, RenrizaJsonOptions.PascalCase);
}

[HttpPost("create-document")]
[RequirePermission("purchase-requests", BeasBusiness.Models.Permission.AccessLevel.ViewAndEditOwnChanges)]
[ProducesResponseType(typeof(PurchaseDocumentResultDto), StatusCodes.Status200OK)]
[ProducesResponseType(StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status409Conflict)]
[ProducesResponseType(StatusCodes.Status502BadGateway)]
public async Task<IActionResult> CreateDocument(
[FromBody] PurchaseDocumentRequestDto request,
CancellationToken ct)
{
    // The document request, the caller and the cancellation token go to CreateDocumentAsync in one
    // call, and its result is returned as 200 with PascalCase JSON.
    var result = await this.purchaseRequestsService.CreateDocumentAsync(request, GetCurrentUser(), ct);
    return new JsonResult(result, RenrizaJsonOptions.PascalCase);
}
}
