using BeasBusiness.Models.SalesOrderToProduction;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.SalesOrderToProduction;

/// <summary>
/// Read-only view of open sales order lines for production planning, with filtering, sorting and
/// paging.
/// </summary>
[ApiController]
[Route("api/views/sales-order-to-production")]
[Tags("Views")]
public class SalesOrderToProductionController : ControllerBase
{
    private readonly ISalesOrderToProductionRepository salesOrderToProductionService;
    private readonly ILogger<SalesOrderToProductionController> logger;

    public SalesOrderToProductionController(
        ISalesOrderToProductionRepository salesOrderToProductionService,
        ILogger<SalesOrderToProductionController> logger)
    {
        this.salesOrderToProductionService = salesOrderToProductionService;
        this.logger = logger;
    }

    /// <summary>
    /// Returns Sales Order lines with shipping dates, filtered by item codes.
    /// </summary>
    /// <param name="itemCodes">Optional. Comma-separated item codes to filter. When empty/null, returns all matching SO lines.</param>
    /// <param name="cardCode">Optional. Filter by customer code.</param>
    /// <param name="warehouse">Optional. Filter by ship-to warehouse.</param>
    /// <param name="dateFrom">Optional. Filter ship date from (inclusive).</param>
    /// <param name="dateTo">Optional. Filter ship date to (inclusive).</param>
    /// <param name="top">Max rows per page (1-500). Default 50.</param>
    /// <param name="skip">Rows to skip for pagination. Default 0.</param>
    /// <param name="sortBy">Sort field: ShipDate (default), DocNum, CardName, ItemCode, RemainingQty.</param>
    /// <param name="sortDirection">Sort direction: asc (default) or desc.</param>
    /// <response code="200">Returns filtered Sales Order lines.</response>
    /// <response code="500">Internal server error.</response>
    [HttpGet]
    [ProducesResponseType(typeof(SalesOrderToProductionResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<SalesOrderToProductionResponseDto>> GetOrders(
        CancellationToken cancellationToken,
        [FromQuery] string? itemCodes = null,
        [FromQuery] string? cardCode = null,
        [FromQuery] string? warehouse = null,
        [FromQuery] DateTime? dateFrom = null,
        [FromQuery] DateTime? dateTo = null,
        [FromQuery] int top = 50,
        [FromQuery] int skip = 0,
        [FromQuery] string sortBy = "ShipDate",
        [FromQuery] string sortDirection = "asc")
    {
        // Stays null when no item codes are given, so the repository applies no item filter
        // instead of matching an empty list.
        string[]? itemCodeArray = null;
        if (!string.IsNullOrWhiteSpace(itemCodes))
        {
            // Trimming and dropping empty entries means "A, ,B," yields ["A","B"]; a value of only
            // commas yields an empty array rather than null.
            itemCodeArray = itemCodes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        // Keeps page size between 1 and 500 whatever the caller sends: top=0 becomes 1, top=1000
        // becomes 500.
        top = Math.Clamp(top, 1, 500);
        // A negative skip is treated as 0 so paging always starts at or after the first row.
        skip = Math.Max(skip, 0);

        // sortBy and sortDirection pass through unchecked; the repository decides how unknown
        // values are handled.
        var result = await salesOrderToProductionService.GetOrders(
            itemCodeArray, cardCode, warehouse, dateFrom, dateTo, top, skip, sortBy, sortDirection, cancellationToken);

        return Ok(result);
    }
}
