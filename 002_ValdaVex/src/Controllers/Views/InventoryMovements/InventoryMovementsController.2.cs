/*
 * Serves one POST endpoint that takes a stock movement filter from the request body, forces its
 * paging values into range, and passes it with the cancellation token to the injected repository,
 * whose result is returned as 200.
 */
namespace ValdaVex.Controllers.Views.InventoryMovements;

using ValdaVex.Controllers.Bases;
using BeasBusiness.Models.StockMovement;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

[ApiController]
[Route("api/views/inventory-movements")]
[Tags("Views")]
public class InventoryMovementsController : ControllerBase
{
    private readonly IInventoryMovementsRepository inventoryMovementsService;
    private readonly ILogger<InventoryMovementsController> logger;

    public InventoryMovementsController(
        IInventoryMovementsRepository inventoryMovementsService,
        ILogger<InventoryMovementsController> logger)
    {
        this.inventoryMovementsService = inventoryMovementsService;
        this.logger = logger;
    }

    /// <summary>Returns all stock movements with optional filters</summary>
    [HttpPost]
    [ProducesResponseType(typeof(StockMovementResponseDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<StockMovementResponseDto>> GetMovements(CancellationToken cancellationToken, [FromBody] StockMovementQueryDto query)
    {
        // A page of zero or less becomes 1, so a request with Page 0 or -3 is asked for page 1.
        query.Page = Math.Max(query.Page, 1);
        // Page size is kept between 1 and 500, so 0 becomes 1 and 1000 becomes 500.
        query.MaxToShow = Math.Clamp(query.MaxToShow, 1, 500);

        var result = await this.inventoryMovementsService.GetMovements(query, cancellationToken);
        return this.Ok(result);
    }
}
