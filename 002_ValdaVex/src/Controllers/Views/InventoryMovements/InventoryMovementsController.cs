using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.StockMovement;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.InventoryMovements
{
    /// <summary>
    /// Controller for Inventory Movements Grid
    /// Handles operations with inventory movements
    /// </summary>
    /// <param name="inventoryMovementsService">Inventory Movements service dependency</param>
    /// <param name="logger">Logger dependency</param>
    [ApiController]
    [Route("api/views/inventory-movements")]
    [Tags("Views")]
    public class InventoryMovementsController(
        IInventoryMovementsRepository inventoryMovementsService,
        ILogger<InventoryMovementsController> logger) : ControllerBase
    {
        /// <summary>
        /// Shared by the class's own permission check; the receipt-prices action spells the same
        /// resource name out as a literal, so a rename here does not carry over to it.
        /// </summary>
        private const string InventoryMovementsResource = "inventory-movements";

        /// <summary>
        /// Retrieves inventory movements
        /// </summary>
        /// <param name="query">Movement query parameters</param>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>Movements with pagination info</returns>
        /// <response code="200">Returns movements</response>
        [HttpPost]
        [RequirePermission(InventoryMovementsResource, AccessLevel.View)]
        [ProducesResponseType(typeof(StockMovementResponseDto), StatusCodes.Status200OK)]
        public async Task<ActionResult<StockMovementResponseDto>> GetMovements(CancellationToken cancellationToken, [FromBody] StockMovementQueryDto query)
        {
            // The query body goes to the repository unchecked, so paging, filtering and any limits
            // on them are decided there, not in this action.
            var result = await inventoryMovementsService.GetMovements(query, cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Retrieves unique receipt prices for a given item code
        /// </summary>
        /// <param name="query">Query parameters including item code</param>
        /// <param name="cancellationToken">Request cancellation token</param>
        /// <returns>List of unique receipt prices</returns>
        /// <response code="200">Returns list of unique receipt prices</response>
        [HttpPost("receipt-prices")]
        [RequirePermissionAny(AccessLevel.View, "inventory-movements", "product-cost")]
        [ProducesResponseType(typeof(List<StockMovementReceiptPriceDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<List<StockMovementReceiptPriceDto>>> GetReceiptPrices(CancellationToken cancellationToken, [FromBody] StockMovementReceiptPriceQueryDto query)
        {
            // Only the item code is checked here; a missing, empty or whitespace-only code fails
            // with a required-field error before any lookup is made.
            if (string.IsNullOrWhiteSpace(query.ItemCode))
                throw FieldValidationException.Required(nameof(query.ItemCode));

            // Only the item code is passed on, so any other fields on the query object have no
            // effect on this lookup.
            var result = await inventoryMovementsService.GetReceiptPrices(query.ItemCode, cancellationToken);
            return Ok(result);
        }
    }
}
