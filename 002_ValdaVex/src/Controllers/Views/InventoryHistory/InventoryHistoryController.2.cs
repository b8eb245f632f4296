/*
 * Serves the read endpoints for one item's inventory under api/views/inventory-history, handing
 * each request to the injected IInventoryHistoryRepository and wrapping its answer in an HTTP
 * response. Every item-scoped action first rejects a blank item code (and the warehouse-scoped
 * ones also a blank warehouse code) with a 400 and a nested error object. Only then does it await
 * a single repository call with the request's cancellation token. Grid-style lists take a
 * GridQuery in a POST body and return BeasResults pages, per-warehouse lists come back as plain
 * lists from GET routes, and two item-independent GETs serve MRP plan data. Only the single-item
 * lookup turns a null repository result into a 404.
 */
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.InventoryHistory;

/// <summary>
/// With [ApiController], a body that cannot bind to GridQuery is answered with an automatic 400
/// before any action runs, so the actions themselves only guard the route strings.
/// </summary>
[ApiController]
[Route("api/views/inventory-history")]
[Tags("Views")]
public class InventoryHistoryController : ControllerBase
{
    /// <summary>
    /// Shared by every action; each action makes exactly one call on it and returns that call's
    /// result.
    /// </summary>
    private readonly IInventoryHistoryRepository inventoryHistoryService;
    private readonly ILogger<InventoryHistoryController> logger;

    public InventoryHistoryController(IInventoryHistoryRepository inventoryHistoryService, ILogger<InventoryHistoryController> logger)
    {
        this.inventoryHistoryService = inventoryHistoryService;
        this.logger = logger;
    }

    /// <summary>
    /// Load inventory history for a specific item
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <param name="itemCode">Item code (Itemcode)</param>
    /// <returns>Inventory history details</returns>
    [HttpGet("{itemCode}")]
    [ProducesResponseType(typeof(InventoryHistoryDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<InventoryHistoryDto>> GetInventoryHistory(CancellationToken cancellationToken, [FromRoute] string itemCode)
    {
        // IsNullOrWhiteSpace also catches a route segment that is only an encoded space, so "%20"
        // is rejected here instead of reaching the repository.
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            // Error bodies nest a code and message under "error", and the code always matches the
            // HTTP status that carries it.
            return BadRequest(new { error = new { code = 400, message = "Item code is required" } });
        }

        // The request's cancellation token is forwarded so an aborted client call can stop the
        // repository work.
        var result = await inventoryHistoryService.LoadInventoryHistory(itemCode, cancellationToken);

        // A null result is the repository's signal that the item is unknown, e.g. itemCode "ABC"
        // produces a 404 with message "Item 'ABC' not found".
        if (result == null)
        {
            return NotFound(new { error = new { code = 404, message = $"Item '{itemCode}' not found" } });
        }

        return Ok(result);
    }

    /// <summary>
    /// Load warehouse stock for an item (paginated)
    /// </summary>
    [HttpPost("{itemCode}/warehouse-stock")]
    [ProducesResponseType(typeof(BeasResults<WarehouseStockDto>), 200)]
    public async Task<ActionResult<BeasResults<WarehouseStockDto>>> GetWarehouseStockPaged(CancellationToken cancellationToken, [FromRoute] string itemCode, [FromBody] GridQuery query)
    {
        // This action uses the same blank-code guard but has no not-found branch: whatever the
        // repository returns, including an empty page, goes out as a 200.
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            return BadRequest(new { error = new { code = 400, message = "Item code is required" } });
        }

        // The GridQuery is passed through unchanged, so paging, sorting and filtering are decided
        // entirely by the repository.
        var result = await inventoryHistoryService.LoadWarehouseStockPaged(itemCode, query, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Load production orders for an item (paginated)
    /// </summary>
    [HttpPost("{itemCode}/production-orders")]
    [ProducesResponseType(typeof(BeasResults<ProductionOrderSummaryDto>), 200)]
    public async Task<ActionResult<BeasResults<ProductionOrderSummaryDto>>> GetProductionOrders(CancellationToken cancellationToken, [FromRoute] string itemCode, [FromBody] GridQuery query)
    {
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            return BadRequest(new { error = new { code = 400, message = "Item code is required" } });
        }

        // Like the warehouse-stock page, this returns the repository's page as-is; the other POST
        // list actions follow the same pattern with their own repository method.
        var result = await inventoryHistoryService.LoadProductionOrders(itemCode, query, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Load sales orders for an item (paginated)
    /// </summary>
    [HttpPost("{itemCode}/sales-orders")]
    [ProducesResponseType(typeof(BeasResults<SalesOrderSummaryDto>), 200)]
    public async Task<ActionResult<BeasResults<SalesOrderSummaryDto>>> GetSalesOrders(CancellationToken cancellationToken, [FromRoute] string itemCode, [FromBody] GridQuery query)
    {
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            return BadRequest(new { error = new { code = 400, message = "Item code is required" } });
        }

        var result = await inventoryHistoryService.LoadSalesOrders(itemCode, query, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Load purchase orders for an item (paginated)
    /// </summary>
    [HttpPost("{itemCode}/purchase-orders")]
    [ProducesResponseType(typeof(BeasResults<PurchaseOrderSummaryDto>), 200)]
    public async Task<ActionResult<BeasResults<PurchaseOrderSummaryDto>>> GetPurchaseOrders(CancellationToken cancellationToken, [FromRoute] string itemCode, [FromBody] GridQuery query)
    {
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            return BadRequest(new { error = new { code = 400, message = "Item code is required" } });
        }

        var result = await inventoryHistoryService.LoadPurchaseOrders(itemCode, query, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Load transfer requests for an item (paginated)
    /// </summary>
    [HttpPost("{itemCode}/transfer-requests")]
    [ProducesResponseType(typeof(BeasResults<TransferRequestSummaryDto>), 200)]
    public async Task<ActionResult<BeasResults<TransferRequestSummaryDto>>> GetTransferRequests(CancellationToken cancellationToken, [FromRoute] string itemCode, [FromBody] GridQuery query)
    {
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            return BadRequest(new { error = new { code = 400, message = "Item code is required" } });
        }

        // Transfer requests are loaded the same way as the sales and purchase order pages, keyed
        // only by item code and the grid query.
        var result = await inventoryHistoryService.LoadTransferRequests(itemCode, query, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Load MRP details for an item and MRP version (paginated)
    /// </summary>
    [HttpPost("{itemCode}/mrp/{mrpId:int}")]
    [ProducesResponseType(typeof(BeasResults<MrpDetailDto>), 200)]
    public async Task<ActionResult<BeasResults<MrpDetailDto>>> GetMrpDetails(CancellationToken cancellationToken, [FromRoute] string itemCode, [FromRoute] int mrpId, [FromBody] GridQuery query)
    {
        // The mrpId route segment carries an int constraint, so a non-numeric value never matches
        // this route and the request ends in a routing 404 instead of reaching this guard.
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            return BadRequest(new { error = new { code = 400, message = "Item code is required" } });
        }

        // The MRP version from the route is passed alongside the item code, so the same item can
        // be paged against different MRP versions.
        var result = await inventoryHistoryService.LoadMrpDetailsPaged(itemCode, mrpId, query, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Load bin locations with stock for an item in a warehouse
    /// </summary>
    [HttpGet("{itemCode}/bin-locations/{warehouseCode}")]
    [ProducesResponseType(typeof(List<BinLocationStockDto>), 200)]
    public async Task<ActionResult<List<BinLocationStockDto>>> GetBinLocations(CancellationToken cancellationToken, [FromRoute] string itemCode, [FromRoute] string warehouseCode)
    {
        // Both codes are checked in one condition, so a blank item code or a blank warehouse code
        // gives the same 400 message.
        if (string.IsNullOrWhiteSpace(itemCode) || string.IsNullOrWhiteSpace(warehouseCode))
        {
            return BadRequest(new { error = new { code = 400, message = "Item code and warehouse code are required" } });
        }

        // This is an unpaged list returned directly rather than wrapped in BeasResults, so it
        // carries no paging metadata.
        List<BinLocationStockDto> results = await inventoryHistoryService.LoadBinLocations(itemCode, warehouseCode, cancellationToken);
        return Ok(results);
    }

    /// <summary>
    /// Load batch numbers with stock for an item in a warehouse
    /// </summary>
    [HttpGet("{itemCode}/batches/{warehouseCode}")]
    [ProducesResponseType(typeof(List<BatchStockDto>), 200)]
    public async Task<ActionResult<List<BatchStockDto>>> GetBatchNumbers(CancellationToken cancellationToken, [FromRoute] string itemCode, [FromRoute] string warehouseCode)
    {
        if (string.IsNullOrWhiteSpace(itemCode) || string.IsNullOrWhiteSpace(warehouseCode))
        {
            return BadRequest(new { error = new { code = 400, message = "Item code and warehouse code are required" } });
        }

        List<BatchStockDto> results = await inventoryHistoryService.LoadBatchNumbers(itemCode, warehouseCode, cancellationToken);
        return Ok(results);
    }

    /// <summary>
    /// Load serial numbers with stock for an item in a warehouse
    /// </summary>
    [HttpGet("{itemCode}/serials/{warehouseCode}")]
    [ProducesResponseType(typeof(List<SerialNumberStockDto>), 200)]
    public async Task<ActionResult<List<SerialNumberStockDto>>> GetSerialNumbers(CancellationToken cancellationToken, [FromRoute] string itemCode, [FromRoute] string warehouseCode)
    {
        if (string.IsNullOrWhiteSpace(itemCode) || string.IsNullOrWhiteSpace(warehouseCode))
        {
            return BadRequest(new { error = new { code = 400, message = "Item code and warehouse code are required" } });
        }

        List<SerialNumberStockDto> results = await inventoryHistoryService.LoadSerialNumbers(itemCode, warehouseCode, cancellationToken);
        return Ok(results);
    }

    /// <summary>
    /// Load warehouse reservations for an item/warehouse
    /// </summary>
    [HttpGet("{itemCode}/reservations/{warehouseCode}")]
    [ProducesResponseType(typeof(List<ReservationSummaryDto>), 200)]
    public async Task<ActionResult<List<ReservationSummaryDto>>> GetWarehouseReservations(CancellationToken cancellationToken, [FromRoute] string itemCode, [FromRoute] string warehouseCode)
    {
        if (string.IsNullOrWhiteSpace(itemCode) || string.IsNullOrWhiteSpace(warehouseCode))
        {
            return BadRequest(new { error = new { code = 400, message = "Item code and warehouse code are required" } });
        }

        List<ReservationSummaryDto> results = await inventoryHistoryService.LoadWarehouseReservations(itemCode, warehouseCode, cancellationToken);
        return Ok(results);
    }

    /// <summary>
    /// Get all MRP plans (versions) for the filter dropdown
    /// </summary>
    [HttpGet("mrp/plans")]
    [ProducesResponseType(typeof(List<MrpPlanDto>), 200)]
    public async Task<ActionResult<List<MrpPlanDto>>> GetMrpPlans(CancellationToken cancellationToken)
    {
        // This action takes no item code and has no guard; its two literal segments cannot collide
        // with the single-segment GET "{itemCode}" route.
        List<MrpPlanDto> results = await inventoryHistoryService.LoadMrpPlans(cancellationToken);
        return Ok(results);
    }

    /// <summary>
    /// Get the default MRP version ID
    /// </summary>
    [HttpGet("mrp/default")]
    [ProducesResponseType(200)]
    public async Task<ActionResult> GetDefaultMrpId(CancellationToken cancellationToken)
    {
        // The id is nullable and is still returned with 200, e.g. 5 becomes {"mrpId":5} and a
        // missing default becomes {"mrpId":null}, so callers must check for null themselves.
        int? mrpId = await inventoryHistoryService.LoadDefaultMrpId(cancellationToken);
        return Ok(new { mrpId });
    }
}
