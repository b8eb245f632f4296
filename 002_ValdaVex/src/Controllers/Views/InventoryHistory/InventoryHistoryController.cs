using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.InventoryHistory
{
    /// <summary>
    /// Controller for Inventory History
    /// Handles complete history information for inventory items
    /// </summary>
    /// <param name="inventoryHistoryService">Inventory History service dependency</param>
    /// <param name="logger">Logger dependency</param>
    [ApiController]
    [Route("api/views/inventory-history")]
    [Tags("Views")]
    [RequirePermission("inventory-history", AccessLevel.View)]
    public class InventoryHistoryController(
        IInventoryHistoryRepository inventoryHistoryService,
        ILogger<InventoryHistoryController> logger) : ControllerBase
    {
        /// <summary>
        /// Retrieves complete history information for an inventory item
        /// </summary>
        /// <param name="itemCode">Item code</param>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>Complete inventory history information</returns>
        /// <response code="200">Returns inventory history information</response>
        /// <response code="404">Item not found</response>
        [HttpGet("{itemCode}")]
        [ProducesResponseType(typeof(InventoryHistoryDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<InventoryHistoryDto>> GetInventoryHistory(CancellationToken cancellationToken, [FromRoute] string itemCode)
        {
            // A route segment of only whitespace still binds, so the check turns it into a
            // required-field error instead of a lookup for a blank item.
            if (string.IsNullOrWhiteSpace(itemCode))
                throw FieldValidationException.Required(nameof(itemCode));

            // A null result means the item does not exist; it becomes an EntityNotFoundException
            // for the item, which matches the documented 404 response.
            var result = await inventoryHistoryService.LoadInventoryHistory(itemCode, cancellationToken);
            if (result == null)
                throw new EntityNotFoundException("ITEM", itemCode);

            return Ok(result);
        }

        /// <summary>
        /// Retrieves warehouse stock (by warehouse) for an inventory item - Server-side paging
        /// </summary>
        /// <param name="itemCode">Item code</param>
        /// <param name="query">Query parameters with pagination settings</param>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>Paginated warehouse stock list with total count</returns>
        /// <response code="200">Returns paginated warehouse stock list</response>
        [HttpPost("{itemCode}/warehouse-stock")]
        [ProducesResponseType(typeof(BeasResults<WarehouseStockDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<BeasResults<WarehouseStockDto>>> GetWarehouseStockPaged(
            CancellationToken cancellationToken,
            [FromRoute] string itemCode,
            [FromBody] GridQuery query)
        {
            // The same item code check as the other per-item actions; the grid query body is
            // handed over as it is.
            if (string.IsNullOrWhiteSpace(itemCode))
                throw FieldValidationException.Required(nameof(itemCode));

            // Paging and the total count come from the repository; this action neither limits the
            // page size nor checks it.
            var result = await inventoryHistoryService.LoadWarehouseStockPaged(
                itemCode, query, cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Retrieves active production orders for an inventory item - Server-side paging
        /// </summary>
        /// <param name="itemCode">Item code</param>
        /// <param name="query">Query parameters with pagination settings</param>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>Paginated production orders list with total count</returns>
        /// <response code="200">Returns paginated production orders list</response>
        [HttpPost("{itemCode}/production-orders")]
        [ProducesResponseType(typeof(BeasResults<ProductionOrderSummaryDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<BeasResults<ProductionOrderSummaryDto>>> GetProductionOrders(
            CancellationToken cancellationToken,
            [FromRoute] string itemCode,
            [FromBody] GridQuery query)
        {
            // Guards against a blank item code before loading production orders.
            if (string.IsNullOrWhiteSpace(itemCode))
                throw FieldValidationException.Required(nameof(itemCode));

            // The result keeps the repository's paging envelope unchanged, so the client reads the
            // total count from it.
            var result = await inventoryHistoryService.LoadProductionOrders(itemCode, query, cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Retrieves active sales orders for an inventory item - Server-side paging
        /// </summary>
        /// <param name="itemCode">Item code</param>
        /// <param name="query">Query parameters with pagination settings</param>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>Paginated sales orders list with total count</returns>
        /// <response code="200">Returns paginated sales orders list</response>
        [HttpPost("{itemCode}/sales-orders")]
        [ProducesResponseType(typeof(BeasResults<SalesOrderSummaryDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<BeasResults<SalesOrderSummaryDto>>> GetSalesOrders(
            CancellationToken cancellationToken,
            [FromRoute] string itemCode,
            [FromBody] GridQuery query)
        {
            // Guards against a blank item code before loading sales orders.
            if (string.IsNullOrWhiteSpace(itemCode))
                throw FieldValidationException.Required(nameof(itemCode));

            var result = await inventoryHistoryService.LoadSalesOrders(itemCode, query, cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Retrieves active purchase orders for an inventory item - Server-side paging
        /// </summary>
        /// <param name="itemCode">Item code</param>
        /// <param name="query">Query parameters with pagination settings</param>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>Paginated purchase orders list with total count</returns>
        /// <response code="200">Returns paginated purchase orders list</response>
        [HttpPost("{itemCode}/purchase-orders")]
        [ProducesResponseType(typeof(BeasResults<PurchaseOrderSummaryDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<BeasResults<PurchaseOrderSummaryDto>>> GetPurchaseOrders(
            CancellationToken cancellationToken,
            [FromRoute] string itemCode,
            [FromBody] GridQuery query)
        {
            // Guards against a blank item code before loading purchase orders.
            if (string.IsNullOrWhiteSpace(itemCode))
                throw FieldValidationException.Required(nameof(itemCode));

            var result = await inventoryHistoryService.LoadPurchaseOrders(itemCode, query, cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Retrieves active transfer requests for an inventory item - Server-side paging
        /// </summary>
        /// <param name="itemCode">Item code</param>
        /// <param name="query">Query parameters with pagination settings</param>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>Paginated transfer requests list with total count</returns>
        /// <response code="200">Returns paginated transfer requests list</response>
        [HttpPost("{itemCode}/transfer-requests")]
        [ProducesResponseType(typeof(BeasResults<TransferRequestSummaryDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<BeasResults<TransferRequestSummaryDto>>> GetTransferRequests(
            CancellationToken cancellationToken,
            [FromRoute] string itemCode,
            [FromBody] GridQuery query)
        {
            // Guards against a blank item code before loading transfer requests.
            if (string.IsNullOrWhiteSpace(itemCode))
                throw FieldValidationException.Required(nameof(itemCode));

            var result = await inventoryHistoryService.LoadTransferRequests(itemCode, query, cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Retrieves MRP details for an inventory item - Server-side paging
        /// </summary>
        /// <param name="itemCode">Item code</param>
        /// <param name="mrpId">MRP ID</param>
        /// <param name="query">Query parameters with pagination settings</param>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>Paginated MRP details list with total count</returns>
        /// <response code="200">Returns paginated MRP details list</response>
        [HttpPost("{itemCode}/mrp/{mrpId:int}")]
        [ProducesResponseType(typeof(BeasResults<MrpDetailDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<BeasResults<MrpDetailDto>>> GetMrpDetails(
            CancellationToken cancellationToken,
            [FromRoute] string itemCode,
            [FromRoute] int mrpId,
            [FromBody] GridQuery query)
        {
            // The route constraint already rejects an mrpId that is not an integer, so only the
            // item code needs checking; zero or negative ids still get through to the repository.
            if (string.IsNullOrWhiteSpace(itemCode))
                throw FieldValidationException.Required(nameof(itemCode));

            // The plan id is passed on without checking that the plan exists; an unknown id is
            // handled by the repository.
            var result = await inventoryHistoryService.LoadMrpDetailsPaged(itemCode, mrpId, query, cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Retrieves bin locations from warehouse
        /// </summary>
        /// <param name="itemCode">Item code</param>
        /// <param name="warehouseCode">Warehouse code</param>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>List of bin locations</returns>
        [HttpGet("{itemCode}/bin-locations/{warehouseCode}")]
        [ProducesResponseType(typeof(List<BinLocationStockDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<List<BinLocationStockDto>>> GetBinLocations(
            CancellationToken cancellationToken,
            [FromRoute] string itemCode,
            [FromRoute] string warehouseCode)
        {
            // Unlike the checks above, this throws a plain ArgumentException naming both codes, so
            // the client gets whatever response the global handling gives that type, not a
            // field-level required error.
            if (string.IsNullOrWhiteSpace(itemCode) || string.IsNullOrWhiteSpace(warehouseCode))
                throw new ArgumentException("Item code and warehouse code are required");

            // Returns a plain list without paging, so every bin location for the item in that
            // warehouse comes back in one response.
            var result = await inventoryHistoryService.LoadBinLocations(itemCode, warehouseCode, cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Retrieves batch numbers from warehouse
        /// </summary>
        /// <param name="itemCode">Item code</param>
        /// <param name="warehouseCode">Warehouse code</param>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>List of batch stock</returns>
        [HttpGet("{itemCode}/batches/{warehouseCode}")]
        [ProducesResponseType(typeof(List<BatchStockDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<List<BatchStockDto>>> GetBatchNumbers(
            CancellationToken cancellationToken,
            [FromRoute] string itemCode,
            [FromRoute] string warehouseCode)
        {
            // Both route codes must be non-blank; this uses the same plain ArgumentException as
            // the bin-location action.
            if (string.IsNullOrWhiteSpace(itemCode) || string.IsNullOrWhiteSpace(warehouseCode))
                throw new ArgumentException("Item code and warehouse code are required");

            // Unpaged list of batches for the item in the given warehouse.
            var result = await inventoryHistoryService.LoadBatchNumbers(itemCode, warehouseCode, cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Retrieves serial numbers from warehouse
        /// </summary>
        /// <param name="itemCode">Item code</param>
        /// <param name="warehouseCode">Warehouse code</param>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>List of serial number stock</returns>
        [HttpGet("{itemCode}/serials/{warehouseCode}")]
        [ProducesResponseType(typeof(List<SerialNumberStockDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<List<SerialNumberStockDto>>> GetSerialNumbers(
            CancellationToken cancellationToken,
            [FromRoute] string itemCode,
            [FromRoute] string warehouseCode)
        {
            // Both route codes must be non-blank before serial numbers are loaded.
            if (string.IsNullOrWhiteSpace(itemCode) || string.IsNullOrWhiteSpace(warehouseCode))
                throw new ArgumentException("Item code and warehouse code are required");

            // Unpaged; every matching serial number is returned in a single response.
            var result = await inventoryHistoryService.LoadSerialNumbers(itemCode, warehouseCode, cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Retrieves reservations in the warehouse
        /// </summary>
        /// <param name="itemCode">Item code</param>
        /// <param name="warehouseCode">Warehouse code</param>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>List of reservation summaries</returns>
        [HttpGet("{itemCode}/reservations/{warehouseCode}")]
        [ProducesResponseType(typeof(List<ReservationSummaryDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<List<ReservationSummaryDto>>> GetWarehouseReservations(
            CancellationToken cancellationToken,
            [FromRoute] string itemCode,
            [FromRoute] string warehouseCode)
        {
            // Both route codes must be non-blank before reservations are loaded.
            if (string.IsNullOrWhiteSpace(itemCode) || string.IsNullOrWhiteSpace(warehouseCode))
                throw new ArgumentException("Item code and warehouse code are required");

            // Unpaged list of reservations for the item in the given warehouse.
            var result = await inventoryHistoryService.LoadWarehouseReservations(itemCode, warehouseCode, cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Retrieves available MRP plans for dropdown
        /// </summary>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>List of MRP plans</returns>
        [HttpGet("mrp/plans")]
        [ProducesResponseType(typeof(List<MrpPlanDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<List<MrpPlanDto>>> GetMrpPlans(CancellationToken cancellationToken)
        {
            // Not tied to any item; it still needs the class-level inventory-history view
            // permission.
            var plans = await inventoryHistoryService.LoadMrpPlans(cancellationToken);
            return Ok(plans);
        }

        /// <summary>
        /// Retrieves the default MRP ID
        /// </summary>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>Default MRP ID or null</returns>
        [HttpGet("mrp/default")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        public async Task<ActionResult> GetDefaultMrpId(CancellationToken cancellationToken)
        {
            // The id may be null when no default is set.
            var defaultMrpId = await inventoryHistoryService.LoadDefaultMrpId(cancellationToken);
            // It is wrapped in an object so that the JSON stays an object with a defaultMrpId
            // property, including when the id is null, and not a bare value.
            return Ok(new { defaultMrpId });
        }
    }
}
